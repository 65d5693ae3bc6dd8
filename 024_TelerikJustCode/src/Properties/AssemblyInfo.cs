using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Extension.Tests")]
