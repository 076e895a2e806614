// Stand-in for the outside danmaku converter (danmu2ass.exe) that Common.Helper.GetAss starts
// with the path of a comment XML. It reads the site's comments, <d p="time,mode,size,colour,...">text</d>,
// and writes the ASS subtitle file beside the XML: a script header and one Dialogue line a
// comment, scrolling (modes 1-3) or fixed at the top (5) or bottom (4), coloured and timed by it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Danmu2Ass
{
    static class Program
    {
        const int Width = 1280, Height = 720, ScrollSeconds = 8, FixedSeconds = 4;

        static int Main(string[] args)
        {
            try
            {
                string xmlPath = args[0].Replace('\\', Path.DirectorySeparatorChar);
                XDocument doc = XDocument.Load(xmlPath);
                StringBuilder ass = new StringBuilder();
                ass.Append("[Script Info]\nScriptType: v4.00+\nCollisions: Normal\n");
                ass.AppendFormat("PlayResX: {0}\nPlayResY: {1}\n\n", Width, Height);
                ass.Append("[V4+ Styles]\nFormat: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding\n");
                ass.Append("Style: Danmaku,Sans,25,&H00FFFFFF,&H00FFFFFF,&H00000000,&H00000000,0,0,0,0,100,100,0,0,1,1,0,7,0,0,0,1\n\n");
                ass.Append("[Events]\nFormat: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text\n");
                var comments = doc.Root.Elements("d").Select(d => new { p = ((string)d.Attribute("p")).Split(','), text = d.Value })
                    .OrderBy(c => double.Parse(c.p[0], CultureInfo.InvariantCulture)).ToList();
                int row = 0;
                foreach (var c in comments)
                {
                    double start = double.Parse(c.p[0], CultureInfo.InvariantCulture);
                    int mode = int.Parse(c.p[1]), size = int.Parse(c.p[2]);
                    int colour = int.Parse(c.p[3]);
                    // ASS colours are &HBBGGRR, the site's are RGB.
                    string bgr = string.Format("&H{0:X2}{1:X2}{2:X2}&", colour & 0xFF, (colour >> 8) & 0xFF, (colour >> 16) & 0xFF);
                    int y = (row++ % (Height / 30)) * 30 + size;
                    string position;
                    double seconds = FixedSeconds;
                    if (mode == 4) position = string.Format("\\an2\\pos({0},{1})", Width / 2, Height - 10);
                    else if (mode == 5) position = string.Format("\\an8\\pos({0},{1})", Width / 2, 10);
                    else
                    {
                        seconds = ScrollSeconds;
                        position = string.Format("\\an7\\move({0},{1},{2},{1})", Width, y, -c.text.Length * size);
                    }
                    ass.AppendFormat("Dialogue: 2,{0},{1},Danmaku,,0000,0000,0000,,{{{2}\\fs{3}\\c{4}}}{5}\n",
                        Time(start), Time(start + seconds), position, size, bgr, c.text.Replace("\n", "\\N"));
                }
                File.WriteAllText(Path.ChangeExtension(xmlPath, ".ass"), ass.ToString(), new UTF8Encoding(true));
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        static string Time(double seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(seconds);
            return string.Format("{0}:{1:00}:{2:00}.{3:00}", (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds / 10);
        }
    }
}
