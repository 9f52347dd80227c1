/*
 * Seven single-letter drawing kinds, fixed to values 0 through 6.
 */
namespace zaldenex.crystal.report
{
    public enum DrawType
    {
        L=0,
        H=1,
        V=2,
        C=3,
        Q=4,
        S=5,
        T=6
    }

    
}
