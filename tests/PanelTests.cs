// Tests of the style panel, each through a fresh run of the example with lines on its standard input.
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class PanelTests
{
    // The example's output, split at each :screen; a config, if given, is the plug-in's file before the start.
    static string[] Run(string input, string config = null)
    {
        // Each run gets a new folder. An optional config file is written there under a [Style]
        // header before the example starts.
        string dir = Directory.CreateTempSubdirectory("signstyler").FullName;
        if (config != null)
        {
            Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "SYVALIX.SignStyler.cfg"), "[Style]\n" + config + "\n");
        }
        // A child process gives every test fresh static state: a new world, plug-in load and
        // config.
        var start = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location)
        {
            WorkingDirectory = dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using Process example = Process.Start(start);
        example.StandardInput.Write(input);
        // Closing standard input makes the example's ReadLine return null and exit.
        example.StandardInput.Close();
        string output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();
        // "Error:" is the stub ZLog.LogError prefix.
        Assert.DoesNotContain("Error:", output);
        // s[0] holds everything before the first :screen, including the load logs. s[i] starts
        // with the i-th screen dump.
        return output.Split("-- screen --\n");
    }

    [Fact]
    public void OpeningForASignShowsThePanelAndStripsTagsAndAPromptHidesIt()
    {
        // signtest wraps "Hi" in colour and size tags. On :use the field shows just "Hi", and
        // :enter saves. A prompt opened with no sign hides the panel and keeps tags in the field.
        string[] s = Run("signtest Hi\n:use\n:screen\n:enter\n:use\n:prompt <b>x</b>\n:screen\n");
        Assert.Contains("панель построена: 520x214, цветов 10, размеров 11, шаблонов 0", s[0]);
        Assert.Contains("SignStyler_preview: Hi (22)", s[1]);
        Assert.Contains("SignStyler_colorcap: Цвет:", s[1]);
        Assert.Contains("SignStyler_sizecap: Размер:", s[1]);
        Assert.Contains("SignStyler_sizeval: обычный", s[1]);
        Assert.DoesNotContain("Шаблон:", s[1]);
        Assert.Contains("field: Hi\n", s[1]);
        Assert.DoesNotContain("панель построена", s[1]);
        Assert.Contains("topic: Name", s[2]);
        Assert.DoesNotContain("SignStyler_", s[2]);
        Assert.Contains("field: <b>x</b>\n", s[2]);
    }

    [Fact]
    public void ClickingADotPicksItsColourAndClickingItAgainClearsIt()
    {
        // Clicking the chosen dot a second time clears the colour and shrinks the dot back.
        string[] s = Run(":use\n:type A\n:click SignStylerDot1\n:screen\n:click SignStylerDot1\n:screen\n");
        Assert.Contains("SignStyler_preview: <color=#FF3B30>A</color> (22)", s[1]);
        Assert.Contains("SignStylerDot1: enlarged", s[1]);
        Assert.Contains("SignStyler_preview: A (22)", s[2]);
        Assert.DoesNotContain("enlarged", s[2]);
    }

    [Fact]
    public void TheArrowsStepTheSizeAndThePreviewFollows()
    {
        // From the default "обычный", three › clicks step through sizes 10, 15 and 20, and one ‹
        // goes back to 15.
        string[] s = Run(":use\n:click ›\n:click ›\n:click ›\n:screen\n:click ‹\n:screen\n");
        Assert.Contains("SignStyler_sizeval: 20 (18)", s[1]);
        Assert.Contains("SignStyler_preview: Превью (16)", s[1]);
        Assert.Contains("SignStyler_sizeval: 15 (18)", s[2]);
    }

    [Fact]
    public void ATemplateReplacesTheFieldAndPreviewsItsLineBreaks()
    {
        // The file holds a backslash and n. The field keeps those two characters, while the
        // preview shows a real line break.
        string[] s = Run(":use\n:type old\n:click 1\n:screen\n", "Stamps = 1=Wood\\nStone|2=");
        Assert.Contains("SignStyler_stampcap: Шаблон:", s[1]);
        Assert.Contains("SignStyler_preview: Wood\nStone (22)", s[1]);
        Assert.Contains("field: Wood\\nStone\n", s[1]);
    }

    [Fact]
    public void ThePreviewFollowsTypingAndShowsADemoWordForNoText()
    {
        // ":type" with no argument sets empty text. Tags with nothing between them count as no
        // text too, so both show the demo word.
        string[] s = Run(":use\n:type Hello\n:screen\n:type <b></b>\n:screen\n:type\n:screen\n");
        Assert.Contains("SignStyler_preview: Hello (22)", s[1]);
        Assert.Contains("SignStyler_preview: Превью (22)", s[2]);
        Assert.Contains("SignStyler_preview: Превью (22)", s[3]);
    }

    [Fact]
    public void EnterSavesTheTextWrappedInTheChosenColourAndSize()
    {
        // The size tag sits inside the colour tag.
        string[] s = Run(":use\n:click SignStylerDot1\n:click ›\n:click ›\n:click ›\n:type A\n:enter\n:screen\n");
        Assert.Contains("sign: <color=#FF3B30><size=20>A</size></color>\n", s[1]);
    }

    [Fact]
    public void SavingWrapsOnlyWhatIsChosenAndLeavesEmptyTextAndPromptsAlone()
    {
        // Four cases: no choice saves plain text, and empty text stays empty even with a dot
        // chosen. The dot 0 colour from the earlier opening still applies to "C", and a prompt
        // keeps its tags.
        string[] s = Run(":use\n:type plain\n:enter\n:screen\n:use\n:click SignStylerDot0\n:type\n:enter\n:screen\n"
            + ":use\n:type C\n:enter\n:screen\n:prompt <i>p</i>\n:enter\n:screen\n");
        Assert.Contains("sign: plain\n", s[1]);
        Assert.Contains("sign: \n", s[2]);
        Assert.Contains("sign: <color=#E5B246>C</color>\n", s[3]);
        Assert.Contains("field: <i>p</i>\n", s[4]);
    }

    [Fact]
    public void EditedConfigChangesTheDotsSizesAndTemplates()
    {
        // With two sizes, one ‹ from the default wraps to the last, 18. The label "3" is the last
        // template button.
        string[] s = Run(":use\n:click ‹\n:screen\n", "Colors = #111,#222\nSizes = 12,18\nStamps = 1=a|2=b|3=c");
        Assert.Contains("цветов 2, размеров 2, шаблонов 3", s[0]);
        Assert.Contains("SignStyler_sizeval: 18 (18)", s[1]);
        Assert.Contains("SignStyler_lbl: 3 (20)", s[1]);
    }

    [Fact]
    public void StampsSkipEmptyAndUnnumberedSlotsKeepEqualsAndStopAtTheFirstTooWide()
    {
        string wide = new string('7', 40);
        // Slots "1=", "=X" and "3" are skipped, and "4=a=b" keeps "a=b". The 40-digit slot is too
        // wide, so a warning is logged and "6=z" is never reached.
        string[] s = Run(":use\n:click 4\n:screen\n", "Stamps = 1=|=X|3|4=a=b|" + wide + "=long|6=z");
        Assert.Contains("Warning: [SignStyler] шаблон '" + wide + "' не влез в панель", s[0]);
        Assert.Contains("шаблонов 3", s[0]);
        Assert.Equal(new[] { "‹", "›", "4" }, s[1].Split('\n').Where(l => l.StartsWith("SignStyler_lbl: ")).Select(l => l.Split(' ')[1]));
        Assert.Contains("field: a=b\n", s[1]);
    }

    [Fact]
    public void SizesWrapAtBothEndsAndThePreviewFontStaysWithinTwelveToForty()
    {
        // ‹ from the default wraps to 300. One › wraps back to the default, and the next › gives
        // 10. The preview font stays between 12 and 40.
        string[] s = Run(":use\n:click ‹\n:screen\n:click ›\n:screen\n:click ›\n:screen\n");
        Assert.Contains("SignStyler_sizeval: 300 (18)", s[1]);
        Assert.Contains("SignStyler_preview: Превью (40)", s[1]);
        Assert.Contains("SignStyler_sizeval: обычный (18)", s[2]);
        Assert.Contains("SignStyler_preview: Превью (22)", s[2]);
        Assert.Contains("SignStyler_sizeval: 10 (18)", s[3]);
        Assert.Contains("SignStyler_preview: Превью (12)", s[3]);
    }
}
