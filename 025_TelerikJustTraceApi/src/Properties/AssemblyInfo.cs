using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Profiler.Tests")]
