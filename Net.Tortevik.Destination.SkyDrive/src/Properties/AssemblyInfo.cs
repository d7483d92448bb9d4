[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Back.Tests")]
