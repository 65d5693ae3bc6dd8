/*
 * Classifies a part of a type name: namespace, class name, delimiter or literal.
 */
namespace Telerik.JustTrace.Api.Session.Profilers
{
    public enum TypeNameContentType
    {
        NameSpace = 0,
        ClassName = 1,
        Delimiter = 2,
        Literal = 3
    }
}
