/*
 * Declares a class in the helpers namespace that holds no members at all.
 */
namespace WPFDevelopers.Minimal.Helpers
{
    public class ElementConvert
    {

    }
}
