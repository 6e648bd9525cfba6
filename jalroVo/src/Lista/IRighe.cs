namespace _jalroVo.Lista
{
    /// <summary>
    /// A list of rows whose item type is not known to the caller (drop-downs, selection popup).
    /// </summary>
    public interface IRighe : System.Collections.IList
    {
        void Reload(System.Collections.IList items);
    }
}
