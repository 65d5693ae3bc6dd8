/*
 * Lists three internal reasons, two of them naming required and invalid tokens.
 */
namespace Telerik.Windows.Controls
{
    internal enum ValidationReason
    {
        RequiredToken,
        InvalidToken,
        Validation
    }
}
