using global::System;
using global::System.CodeDom.Compiler;
using global::System.Diagnostics;
using global::System.Diagnostics.CodeAnalysis;
using global::System.Reflection;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.InteropServices;
using global::System.Threading.Tasks;

#pragma warning disable 1591 // https://github.com/dotnet/roslyn/issues/12643

/// <summary>
/// Build time tokens and stamps for the Ixdalin.Intrusion.Api assembly.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.4.216.537")]
[ExcludeFromCodeCoverage]
static class ThisAssembly
{
    internal const string AssemblyVersion = "4.0.5.63022";
    internal const string AssemblyFileVersion = "4.0.5.63022";
    internal const string AssemblyInformationalVersion = "4.0.5+2ef63cc651";
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyName = "Ixdalin.Intrusion.Api";
    internal const string AssemblyTitle = "Ixdalin.Intrusion.Api";
    internal const string RootNamespace = "Ixdalin.Intrusion.Api";
    internal const string GitCommitId = "2ef63cc651c64d613fc9077187729b02ba7aedbe";
    internal const bool IsPrerelease = false;
    internal const bool IsPublicRelease = false;
    internal static readonly DateTime GitCommitDate = new DateTime(637704844380000000, DateTimeKind.Utc);
}

#pragma warning restore 1591
