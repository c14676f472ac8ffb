using System.Reflection;

[assembly: AssemblyVersion("25.519.8.2025")]
