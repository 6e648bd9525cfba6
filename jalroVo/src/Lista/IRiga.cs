/*
 * Marks list rows whose selection state can be read and set.
 */
namespace _jalroVo.Lista
{
    public interface IRiga
    {
        bool IsSelected { get; set; }
    }
}
