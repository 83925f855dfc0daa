using System.IO;
using Xunit;

// The forms share Mono's one WinForms thread state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SybeFen.Tests
{
    /// <summary>
    /// A small line-based fixture definition: PAN coarse/fine by "Fine", TILT by "Low", a gobo
    /// with a range table and a dimmer.
    /// </summary>
    static class Definition
    {
        public const string Text =
            "; test fixture\n" +
            "DEVICE 0 0 0 0 Std 0 16\n" +
            "NAME \"Acme Lights\" \"Spot 1\"\n" +
            "DMX\n" +
            "CH 0 0 1 0 0 0 0 Pan 128 0 0\n" +
            "CH 0 0 2 0 0 0 0 PanFine 0 0 0\n" +
            "CH 0 0 3 0 0 0 0 Tilt 128 0 0\n" +
            "CH 0 0 4 0 0 0 0 TiltLow 128 0 0\n" +
            "CH 0 0 5 0 0 0 0 Gobo1 -1 0 0\n" +
            "CH 0 0 6 0 0 0 0 Dim 200 255 0\n" +
            "END\n" +
            "RANGE 1 ;Gobo1\n" +
            "   0  10  Open\n" +
            "  11  20  Gobo 2 \"x\"\n" +
            "REND\n";

        public static string write(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        public static FixtureInfo convert()
        {
            return new Convertor().doConversion(write(Text));
        }
    }
}
