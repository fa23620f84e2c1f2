/*
 * Base for panels loaded by type name that are shown and closed with a tween. Subclasses extend
 * Start and call the base first.
 */
namespace JALRERA.UI
{
    public class TweenBaseObject<T> : ContentChildren<T> where T : TweenBaseObject<T>
    {
        protected virtual void Start()
        {
        }
    }
}
