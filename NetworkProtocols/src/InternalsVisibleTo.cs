using System.Runtime.CompilerServices;

// The tests lay out the internal standard buttons (FUI.Buttons).
[assembly: InternalsVisibleTo("Tango.Tests")]
