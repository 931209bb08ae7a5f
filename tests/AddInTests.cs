/*
 * Each test checks the lines the host prints and the files left in the copied folder. The weave
 * tests also compare every file before and after, so the edits a weave makes must be rolled back.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each job as a user runs it: AopHost on a copy of a sample (ShopJ: one J# file), under xvfb-run.
public class AddInTests
{
    static string Copy(string sample)
    {
        // A random folder under temp with the sample's name as the last part, so the project name
        // stays the sample's and no two tests share files.
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), sample);
        Directory.CreateDirectory(folder);
        foreach (string file in Directory.GetFiles("../../../../samples/" + sample))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        return folder;
    }

    static string[] Run(string folder, string command)
    {
        Process host = Process.Start(new ProcessStartInfo("xvfb-run", "-a mono AopHost.exe " + folder + " " + command)
            { UseShellExecute = false, RedirectStandardOutput = true });
        // Empty entries are dropped, so a trailing newline adds no line.
        return host.StandardOutput.ReadToEnd().Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// The contents of the folder's top-level files, joined in name order, so one string comparison
    /// covers all of them.
    /// </summary>
    static string Files(string folder) => string.Join("|", Directory.GetFiles(folder).OrderBy(f => f).Select(File.ReadAllText));

    [Fact]
    public void AspectAddinIsHandled()
    {
        Assert.Equal("Exec AopDotNetAddIn.Connect.AspectAddin: handled True", Run(Copy("Shop"), "AspectAddin").Last());
    }

    [Theory]
    [InlineData("Shop", "TraceAspect.cs", "namespace Shop\n{\n    public class TraceAspect")]
    [InlineData("ShopVB", "TraceAspect.vb", "Public Class TraceAspect")]
    [InlineData("ShopJ", "TraceAspect.jsl", "package ShopJ;\n\npublic class TraceAspect")]
    public void NewAspectFillsTheTemplateAndReferencesAspectLib(string sample, string file, string filledIn)
    {
        string folder = Copy(sample), descriptor = folder + "/aspectDescriptor.xml";
        // A sample without a descriptor is checked against "<Aspects>", so the new one must
        // contain that root tag; an existing descriptor must survive unchanged inside the new one.
        string before = File.Exists(descriptor) ? File.ReadAllText(descriptor) : "<Aspects>";

        Assert.Equal(new[] { "Execute: wizardResultSuccess" }, Run(folder, "NewAspect TraceAspect"));
        Assert.Contains(filledIn, File.ReadAllText(Path.Combine(folder, file)));
        Assert.Contains(before, File.ReadAllText(descriptor));
        Assert.True(File.Exists(folder + "/AspectLib.dll"));
    }

    [Theory]
    [InlineData("Shop", "", "", "before GetPrice", "price of tea", "buying tea", "after Buy of Shop.Shop")]
    [InlineData("ShopVB", "", "", "before GetPrice", "price of tea", "buying tea", "after Buy")]
    [InlineData("Shop", "Shop.Get*", "*", "before Main", "before GetPrice", "price of tea", "before Buy", "buying tea",
                "after Buy of Shop.Shop")]
    [InlineData("ShopJ", "", "", "AopDotNetAddIn: AopDotNet Can't be used with this project", "Parameter name: Code Provider")]
    [InlineData("Shop", "delete", "", "AopDotNetAddIn: aspectDescriptor.xml is not found in the Project")]
    [InlineData("Shop", "\"Before\"", "\"Missing\"", "AopDotNetAddIn: Error Compiling the weaved code")]
    public void WeaveShowsEachAdviceAroundItsPointcutOrTheErrorAndRestoresTheFiles(string sample, string from, string to, params string[] expected)
    {
        string folder = Copy(sample), descriptor = folder + "/aspectDescriptor.xml";
        File.Copy("AspectLib.dll", folder + "/AspectLib.dll");
        // "delete" removes the descriptor; otherwise a non-empty from is replaced by to. For
        // example, "Before" to "Missing" names an advice method the aspect lacks, so the woven
        // code fails to compile.
        if (from == "delete")
            File.Delete(descriptor);
        else if (from != "")
            File.WriteAllText(descriptor, File.ReadAllText(descriptor).Replace(from, to));
        // Taken after the descriptor edit, so the restore is checked against the edited files.
        string files = Files(folder);

        string[] output = Run(folder, "WeaveAspects");
        // The first line is the QueryStatus line, and compiler error lines vary, so both are left
        // out of the comparison.
        Assert.Equal(expected.Concat(new[] { "Exec AopDotNetAddIn.Connect.WeaveAspects: handled True" }), output.Skip(1).Where(line => !line.Contains(": error ")));
        Assert.Equal(files, Files(folder));
    }
}
