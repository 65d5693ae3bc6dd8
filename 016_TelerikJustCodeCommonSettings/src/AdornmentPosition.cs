/*
 * Three places a visual adornment can sit relative to a declaration.
 */
namespace Telerik.JustCode.CommonSettings
{
    public enum AdornmentPosition
    {
        LeftOfDeclaration,
        RightOfDeclaration,
        AboveDeclaration
    }
}
