/*
 * Declares an empty internal class in the shared namespace, with no members.
 */
namespace PWCommon
{
    using PWID.Enumerations;
    using PWID.Interfaces;

    internal class modUtils
    {
    }
}
