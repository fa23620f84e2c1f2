/*
 * Where a share went.
 */
namespace JALRERA.UI
{
    public enum ShareType
    {
        Twitter,
        Facebook,
        LINE,
        Other
    }
}
