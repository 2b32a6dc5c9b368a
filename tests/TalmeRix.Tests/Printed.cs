namespace TalmeRix.Tests;

// What the host prints while this is open (pages, popups, alerts, toasts, speech, what the messaging and mail
// stand-ins deliver, exceptions the UI thread did not handle); it is printed on when this closes.
sealed class Printed : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new();

    public Printed() => Console.SetOut(TextWriter.Synchronized(output));

    public override string ToString() => output.ToString();

    public void Dispose()
    {
        Console.SetOut(console);
        console.Write(output);
    }
}
