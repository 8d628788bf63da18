using System;
using System.IO;
using Xunit;

// The start: the example runs the title through to the main menu.
public class StartTests
{
    [Fact]
    public void TheStartRunsTheTitleThroughToTheMainMenu()
    {
        GameHost.Restart();
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(""));
        int code;
        try
        {
            code = Program.Main(new string[0]);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal(0, code);
        Assert.Contains("== scene scCartoon", output.ToString());
        Assert.Contains("== scene scMainMenu", output.ToString());
    }
}
