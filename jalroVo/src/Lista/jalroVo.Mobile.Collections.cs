/*
 * Turns lists of models into observable collections of item wrappers, with one collection class
 * per model type. Each Reload clears the collection and wraps every model in a new item before
 * adding it, so bound views see a Reset followed by one Add per item. Most collections also relay
 * a per-item delete request. InsertItem, which every Add passes through, subscribes the collection
 * to the item's OnDeleteItem, and the collection re-raises it as its own OnDeleteItem. Righe<T> is
 * the generic variant: it implements IRighe and can also be reloaded from an untyped IList.
 */
using System.Collections.Generic;
using System.Linq;

namespace _jalroVo.Lista
{
	/// <summary>
	/// Holds ItemAutocomplete wrappers and has no delete event; AutocompleteBoxed filters on each
	/// wrapper's ToString and displays its Model.
	/// </summary>
	public class ListaAutocomplete<T> : System.Collections.ObjectModel.ObservableCollection<ItemAutocomplete<T>>
	{
		public ListaAutocomplete()
			: base()
		{
		}

		/// <summary>
		/// Clearing first leaves exactly the given items, in their order; a null list throws from
		/// the foreach after the collection has already been emptied.
		/// </summary>
		public void Reload(List<T> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemAutocomplete<T>(i);
				this.Add(view);
			}
		}
	}

	/// <summary>
	/// Wrapper list for CategoriaRilievo models: nothing is subscribed on insert, so it raises only
	/// the standard collection-change notifications.
	/// </summary>
	public class ListaCategorieRilievo : System.Collections.ObjectModel.ObservableCollection<ItemCategoriaRilievo>
	{
		public ListaCategorieRilievo()
			: base()
		{
		}

		public void Reload(List<CategoriaRilievo> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemCategoriaRilievo(i);
				this.Add(view);
			}
		}
	}

	public class ListaCondivisione : System.Collections.ObjectModel.ObservableCollection<ItemCondivisione>
	{
		/// <summary>
		/// Delete notifications carry the item wrapper, not the model, so a handler receives the
		/// same instance that sits in the collection.
		/// </summary>
		public delegate void OnDeleteItemHandler(ItemCondivisione item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaCondivisione()
			: base()
		{
		}

		public void Reload(List<Condivisione> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemCondivisione(i);
				this.Add(view);
			}
		}

		/// <summary>
		/// Add and Insert both end up here, so every item placed by Reload is wired too. The base
		/// insert runs first, so the item is already in the list when the subscription is made.
		/// Wrappers with a null Model are kept but never forward delete requests.
		/// </summary>
		protected override void InsertItem(int index, ItemCondivisione item)
		{
			base.InsertItem(index, item);

			if (item.Model == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemCondivisione item)
		{
			// Copying the event to a local means a handler removed between the null check and the
			// call cannot cause a null invocation; with no subscribers the request is dropped.
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}

	public class ListaDocumenti : System.Collections.ObjectModel.ObservableCollection<ItemDocumento>
	{
		public delegate void OnDeleteItemHandler(ItemDocumento item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaDocumenti()
			: base()
		{
		}

		public void Reload(List<Documento> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemDocumento(i);
				this.Add(view);
			}
		}

		/// <summary>
		/// Unlike the other lists, this one subscribes every inserted item without checking its
		/// Model.
		/// </summary>
		protected override void InsertItem(int index, ItemDocumento item)
		{
			base.InsertItem(index, item);
			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemDocumento item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}

	public class ListaEnti : System.Collections.ObjectModel.ObservableCollection<ItemEnte>
	{
		public delegate void OnDeleteItemHandler(ItemEnte item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaEnti()
			: base()
		{
		}

		public void Reload(List<Ente> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemEnte(i);
				this.Add(view);
			}
		}

		protected override void InsertItem(int index, ItemEnte item)
		{
			base.InsertItem(index, item);

			if (item.Model == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemEnte item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}

	public class ListaEntiGruppi : System.Collections.ObjectModel.ObservableCollection<ItemEnteGruppo>
	{
		public delegate void OnDeleteItemHandler(ItemEnteGruppo item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaEntiGruppi()
			: base()
		{
		}

		/// <summary>
		/// Builds the list in a fixed order: one entry with neither Ente nor Gruppo, then every
		/// Gruppo, then every Ente. For example, 1 gruppo and 2 enti give four items: index 0 is
		/// the empty entry, 1 the gruppo, and 2 and 3 the enti.
		/// </summary>
		public void Reload(List<Ente> enti, List<Gruppo> gruppi)
		{
			this.Clear();

			var eraseEntry = new ItemEnteGruppo(null, null);
			this.Add(eraseEntry);

			foreach (var i in gruppi)
			{
				var view = new ItemEnteGruppo(null, i);
				this.Add(view);
			}

			foreach (var i in enti)
			{
				var view = new ItemEnteGruppo(i, null);
				this.Add(view);
			}
		}

		protected override void InsertItem(int index, ItemEnteGruppo item)
		{
			base.InsertItem(index, item);

			// Only entries built from an Ente forward delete requests; the leading empty entry and
			// the Gruppo entries never raise OnDeleteItem through this list.
			if (item.Ente == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemEnteGruppo item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}

	public class ListaLinks : System.Collections.ObjectModel.ObservableCollection<ItemLink>
	{
		public delegate void OnDeleteItemHandler(ItemLink item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaLinks()
			: base()
		{
		}

		public void Reload(List<Link> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemLink(i);
				this.Add(view);
			}
		}

		protected override void InsertItem(int index, ItemLink item)
		{
			base.InsertItem(index, item);

			if (item.Model == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemLink item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}

	public class ListaNotifiche : System.Collections.ObjectModel.ObservableCollection<ItemNotifica>
	{
		public delegate void OnDeleteItemHandler(ItemNotifica item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaNotifiche()
			: base()
		{
		}

		public void Reload(List<Notifica> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemNotifica(i);
				this.Add(view);
			}
		}

		protected override void InsertItem(int index, ItemNotifica item)
		{
			base.InsertItem(index, item);

			if (item.Model == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemNotifica item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}

	/// <summary>
	/// Carries the chosen IRiga and its position, both fixed at construction and read-only
	/// afterward.
	/// </summary>
	public class RigaSelezionataEventArgs : System.EventArgs
	{
		public IRiga SelectedItem { get; }

		public int SelectedItemIndex { get; }

		public RigaSelezionataEventArgs(IRiga selectedItem, int selectedItemIndex)
			: base()
		{
			this.SelectedItem = selectedItem;
			this.SelectedItemIndex = selectedItemIndex;
		}
	}

	/// <summary>
	/// Generic row list that also implements IRighe; each Riga&lt;T&gt; wraps one T, and no delete
	/// event is forwarded.
	/// </summary>
	public class Righe<T> : System.Collections.ObjectModel.ObservableCollection<Riga<T>>, IRighe
	{
		public Righe()
			: base()
		{
		}

		public void Reload(List<T> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new Riga<T>(i);
				this.Add(view);
			}
		}

		/// <summary>
		/// Untyped overload: each element is cast to T, so an element of another type throws
		/// InvalidCastException partway through, leaving the rows added before it in place.
		/// </summary>
		public void Reload(System.Collections.IList items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new Riga<T>((T)i);
				this.Add(view);
			}
		}
	}

	public class ListaRilievi : System.Collections.ObjectModel.ObservableCollection<ItemRilievo>
	{
		public delegate void OnDeleteItemHandler(ItemRilievo item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaRilievi()
			: base()
		{
		}

		public void Reload(List<Rilievo> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemRilievo(i);
				this.Add(view);
			}
		}

		protected override void InsertItem(int index, ItemRilievo item)
		{
			base.InsertItem(index, item);

			if (item.Model == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemRilievo item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}

		/// <summary>
		/// Rebuilds every ItemRilievo from the models already held, keeping their order, so each
		/// model gets a fresh wrapper and a fresh subscription through InsertItem.
		/// </summary>
		internal void Reload()
		{
			// The models are copied to a list before Clear, because afterward the collection would
			// have nothing left to read.
			var lst = this.Select(x => x.Model).ToList();
			this.Clear();

			foreach (var elem in lst)
			{
				var view = new ItemRilievo(elem);
				this.Add(view);
			}
		}
	}

	public class ListaSubVigneti : System.Collections.ObjectModel.ObservableCollection<ItemSubVigneto>
	{
		public delegate void OnDeleteItemHandler(ItemSubVigneto item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaSubVigneti()
			: base()
		{
		}

		public void Reload(List<SubVigneto> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemSubVigneto(i);
				this.Add(view);
			}
		}

		/// <summary>
		/// Same wiring rule as the other delete-forwarding lists: the base insert runs first, then
		/// the item is subscribed only when its Model is set.
		/// </summary>
		protected override void InsertItem(int index, ItemSubVigneto item)
		{
			base.InsertItem(index, item);

			if (item.Model == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemSubVigneto item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}

	public class ListaTipiRilievo : System.Collections.ObjectModel.ObservableCollection<ItemTipoRilievo>
	{
		public ListaTipiRilievo()
			: base()
		{
		}

		public void Reload(List<TipoRilievo> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemTipoRilievo(i);
				this.Add(view);
			}
		}
	}

	public class ListaVigne : System.Collections.ObjectModel.ObservableCollection<ItemVigna>
	{
		public delegate void OnDeleteItemHandler(ItemVigna item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaVigne()
			: base()
		{
		}

		public void Reload(List<Vigna> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemVigna(i);
				this.Add(view);
			}
		}

		protected override void InsertItem(int index, ItemVigna item)
		{
			base.InsertItem(index, item);

			if (item.Model == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemVigna item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}

	public class ListaVigneti : System.Collections.ObjectModel.ObservableCollection<ItemVigneto>
	{
		public delegate void OnDeleteItemHandler(ItemVigneto item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaVigneti()
			: base()
		{
		}

		public void Reload(List<Vigneto> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemVigneto(i);
				this.Add(view);
			}
		}

		protected override void InsertItem(int index, ItemVigneto item)
		{
			base.InsertItem(index, item);

			if (item.Model == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		private void View_OnDeleteItem(ItemVigneto item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}

	/// <summary>
	/// The last delete-forwarding list; Reload and InsertItem follow the same clear-then-add and
	/// null-Model rules as ListaVigne.
	/// </summary>
	public class ListaVitigni : System.Collections.ObjectModel.ObservableCollection<ItemVitigno>
	{
		public delegate void OnDeleteItemHandler(ItemVitigno item);

		public event OnDeleteItemHandler OnDeleteItem;

		public ListaVitigni()
			: base()
		{
		}

		public void Reload(List<Vitigno> items)
		{
			this.Clear();

			foreach (var i in items)
			{
				var view = new ItemVitigno(i);
				this.Add(view);
			}
		}

		protected override void InsertItem(int index, ItemVitigno item)
		{
			base.InsertItem(index, item);

			if (item.Model == null)
				return;

			item.OnDeleteItem += View_OnDeleteItem;
		}

		/// <summary>
		/// Forwards the wrapper unchanged to this list's own subscribers, using the same local-copy
		/// guard as the other lists.
		/// </summary>
		private void View_OnDeleteItem(ItemVitigno item)
		{
			var x = OnDeleteItem;

			if (x != null)
				x(item);
		}
	}
}
