using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DraveRen.Tests")]
