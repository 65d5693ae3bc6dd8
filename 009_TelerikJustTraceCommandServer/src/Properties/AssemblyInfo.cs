using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The type library's id (LIBID), read when the server registers itself.
[assembly: Guid("61813194-41A1-4882-AFC1-29F838FA0F34")]
[assembly: InternalsVisibleTo("Profiler.Tests")]
