using System;
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using Interop;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;

namespace Bridelia
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            InteropService interopService = new InteropService("Bridelia", -1, "127.0.0.1", 31337);

            AIEngine aiEngine;
            try
            {
                aiEngine = new AIEngine(interopService);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Environment.Exit(0);
                return;
            }

            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        // Both catch blocks only log, so one failing frame never stops the loop.
                        aiEngine.Run();
                        Thread.Sleep(13);
                    }
                    catch (AggregateException ae)
                    {
                        foreach (var e in ae.InnerExceptions)
                            Console.WriteLine(e.Message);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            });



            var form = new DoublebufferedForm();

            form.Paint +=delegate(object s, PaintEventArgs e)
                {
                    Bitmap currentBitmap = aiEngine.CurrentBitmap;
                    if (currentBitmap == null)
                        return;

                    Graphics g = e.Graphics;
                    // The 0.6 scale applies to everything drawn after it, so the bitmap, arrow and
                    // path stay aligned in map pixels.
                    g.ScaleTransform(0.6f, 0.6f);

                    g.DrawImage(currentBitmap, 0, 0);

                    PlayerState state = aiEngine.OldState;
                    

                    Vector2d end = state.Position + state.Direction;

                    using (Pen pen = new Pen(Color.Blue, 5.0f))
                        g.DrawLine(pen, (float)state.Position.X, (float)state.Position.Y, (float)end.X,
                            (float)end.Y);
                    if (state.Path != null)
                    {
                        // Draw path
                        var path = new System.Collections.Generic.List<Rectangle>();

                        TilePos[] pathArr = state.Path.ToArray();
                        foreach (TilePos p in pathArr)
                        {
                            // Path tiles are drawn as 128-pixel squares, whatever the map's actual
                            // tile size.
                            path.Add(new Rectangle(p.X*128, p.Y*128, 128, 128));
                        }

                        if (path.Count > 0)
                            g.DrawRectangles(Pens.Cyan, path.ToArray());
                    }
                    
                };

            // Each idle pass invalidates the form, and the paint that follows empties the message
            // queue again. Idle therefore keeps firing, repainting the view roughly every 16 ms.
            Application.Idle += delegate(object sender, EventArgs eventArgs)
            {
                form.Invalidate();
                Thread.Sleep(16);
            };

            Application.EnableVisualStyles();
            Application.Run(form);
        }
    }
}
