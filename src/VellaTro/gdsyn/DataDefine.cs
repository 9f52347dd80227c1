/*
 * Declares an empty internal class with no members or behavior.
 */
namespace VellaTro.gdsyn
{
    class DataDefine
    {
    }
}
