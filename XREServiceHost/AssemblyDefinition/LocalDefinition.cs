/*
 * Supplies the description that GlobalDefinition reuses as its file description.
 */
namespace AssemblyDefinition
{
    internal class LocalDefinition
    {
        public const string copyright_year = "2018";
        public const string description = "XREServiceHost";
    }
}
