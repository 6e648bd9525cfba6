/*
 * Contract for views that validate themselves and can be mandatory.
 */
namespace _jalroVo.Custom
{
    public interface IViewWithLabel
    {
        void Validate();

        bool Required { get; set; }

    }
}
