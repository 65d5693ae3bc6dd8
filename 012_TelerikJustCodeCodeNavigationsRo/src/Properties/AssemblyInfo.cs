[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Extension.Tests")]
