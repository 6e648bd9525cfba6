// Stands in for Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity.LoadApplication,
// ExportRendererAttribute and the renderer bases the head derives from (renderers attach to their element
// and follow its property changes; their native views keep what they are given).
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        /// <summary>Installs the headless platform: services on the main looper, renderers and dependencies registered.</summary>
        public static void Init(Context activity, Bundle bundle) => Platform.Android.HeadlessPlatform.Init(activity);
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => null;

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers =
            new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The renderer registered for the element's type, once the element is shown; else null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            renderers.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void CreateRenderer(VisualElement element, Context context)
        {
            if (renderers.TryGetValue(element, out _))
                return;
            var renderer = Internals.Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            if (renderer == null)
                return;
            renderers.Add(element, renderer);
            renderer.SetElement(element);
        }
    }

    public class FormsAppCompatActivity : AppCompatActivity
    {
        Xamarin.Forms.Application formsApplication;
        bool started;

        public void LoadApplication(Xamarin.Forms.Application application)
        {
            formsApplication = application ?? throw new ArgumentNullException(nameof(application));
            HeadlessPlatform.Load(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (formsApplication != null && !started)
            {
                started = true;
                formsApplication.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            HeadlessPlatform.Show(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            formsApplication?.SendSleep();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            formsApplication?.SendResume();
        }

        /// <summary>The top modal page, else the main page, may handle the back key (a NavigationPage pops); else the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (!HeadlessPlatform.SendBackButtonPressed(this))
                base.OnBackPressed();
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class ButtonRenderer : ViewRenderer<Button, AppCompatButton>
    {
        public ButtonRenderer(Context context) : base(context) { }

        protected override AppCompatButton CreateNativeControl() => new AppCompatButton(Context);

        /// <summary>
        /// Only the native button is created; the element's text, colours and font are never copied
        /// onto it as Xamarin.Forms' ButtonRenderer does, so Control keeps the state it was built
        /// with.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(CreateNativeControl());
        }
    }

    public class CarouselPageRenderer : VisualElementRenderer<CarouselPage>
    {
        public CarouselPageRenderer(Context context) : base(context) { }
    }
}
