/*
 * Names crop regions by number, with pHash set apart at 99.
 */
using System.Drawing.Imaging;



namespace libHashingMono
{
    public enum TiposCorte
    {
        All=0,
        Left =1,
        Middle=2,
        Right=3,
        Center=4,
        Banner=5,
        pHash=99
    }

}
