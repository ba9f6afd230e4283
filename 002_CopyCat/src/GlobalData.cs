/*
 * Exposes one LocalData instance through a static property that any code can read or replace.
 */
namespace CopyCat
{
    public static class GlobalData
    {
        public static LocalData LocalData { get; set; }
    }
}
