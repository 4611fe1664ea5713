/*
 * Checks the built StyleLibrary.dll in two ways. ResourceReader opens its g.resources and must
 * find themes/generic.baml naming ToggleSwitch and its two text properties. PEReader then reads
 * the assembly metadata and must find ThemeInfoAttribute among the assembly's custom attributes.
 */
using System.Collections;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Resources;
using System.Text;
using Xunit;

namespace StyleLibrary.Tests;

/// <summary>Reads the built StyleLibrary assembly: WPF finds ToggleSwitch's default template only through
/// the assembly's ThemeInfo attribute and a themes/generic.baml at the root of its resources.</summary>
public class ThemeTests
{
    /// <summary>
    /// The DLL must sit in the test's output folder next to the test assembly.
    /// </summary>
    static readonly string Dll = Path.Combine(AppContext.BaseDirectory, "StyleLibrary.dll");

    [Fact]
    public void ToggleSwitchTemplateIsWhereWpfLooks()
    {
        var assembly = Assembly.LoadFrom(Dll);
        using var reader = new ResourceReader(assembly.GetManifestResourceStream("StyleLibrary.g.resources")!);
        // When the entry is missing, SingleOrDefault gives a default DictionaryEntry whose Value
        // is null, which the next assertion catches.
        var theme = reader.Cast<DictionaryEntry>().SingleOrDefault(e => (string)e.Key == "themes/generic.baml");
        Assert.NotNull(theme.Value);
        var bytes = new MemoryStream();
        ((Stream)theme.Value).CopyTo(bytes);
        // BAML is binary, so it is decoded only to search for the type and property names as text.
        var baml = Encoding.UTF8.GetString(bytes.ToArray());
        Assert.Contains("ToggleSwitch", baml);
        Assert.Contains("ToggledText", baml);
        Assert.Contains("UntoggledText", baml);

        using var pe = new PEReader(File.OpenRead(Dll));
        var metadata = pe.GetMetadataReader();
        var attributes = metadata.GetAssemblyDefinition().GetCustomAttributes().Select(handle =>
        {
            // The casts take the attribute's constructor as a member reference whose parent is a
            // type reference, which is the case for attribute types from another assembly, such as
            // WPF's ThemeInfoAttribute; only the bare type name is compared.
            var constructor = metadata.GetMemberReference((MemberReferenceHandle)metadata.GetCustomAttribute(handle).Constructor);
            return metadata.GetString(metadata.GetTypeReference((TypeReferenceHandle)constructor.Parent).Name);
        });
        Assert.Contains("ThemeInfoAttribute", attributes);
    }
}
