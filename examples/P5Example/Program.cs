// The glove library's short example: opens glove 0, prints its readings for a few frames, then
// calibrates and saves. The glove is the one that the P5_GLOVE sample file plays back.
using System;
using System.Windows.Forms;
using P5;

static class Program
{
    static int Main(string[] args)
    {
        // The optional first argument is the frame count, 3 by default; a non-number throws
        // FormatException.
        int frames = args.Length > 0 ? int.Parse(args[0]) : 3;
        using (var form = new Form { ClientSize = new System.Drawing.Size(640, 480) })
        using (var glove = new P5Glove())
        {
            glove.FastStartTracker(form);
            // Exits with 1 before any reading; the using blocks still dispose the glove and the
            // form.
            if (!glove.Initialized)
            {
                Console.WriteLine("No glove found (set P5_GLOVE to a sample file).");
                return 1;
            }
            for (int i = 0; i < frames; i++)
            {
                glove.Process();
                Console.WriteLine("frame {0}: pos {1} {2} {3} mouse {4} {5} {6}", i, glove.X, glove.Y, glove.Z,
                    glove.MouseX, glove.MouseY, glove.MouseZ);
                Console.WriteLine("  yaw {0} ({1}) pitch {2} ({3}) roll {4} ({5})", glove.AbsoluteYaw, glove.RelativeYaw,
                    glove.AbsolutePitch, glove.RelativePitch, glove.AbsoluteRoll, glove.RelativeRoll);
                Console.WriteLine("  bends {0} {1} {2} {3} {4} buttons {5}{6}{7}{8}", glove.Thumb, glove.Index,
                    glove.Middle, glove.Ring, glove.Pinky, glove.ButtonA ? "A" : "-", glove.ButtonB ? "B" : "-",
                    glove.ButtonC ? "C" : "-", glove.ButtonD ? "D" : "-");
                // Each argument ORs a finger with a bend state; fist and point differ only in the
                // index finger, totally bent against straight.
                int thumb = (int)(Fingers.Thumb | Fingers.TotallyBent), middle = (int)(Fingers.Middle | Fingers.TotallyBent),
                    ring = (int)(Fingers.Ring | Fingers.TotallyBent), pinky = (int)(Fingers.Pinky | Fingers.TotallyBent);
                bool fist = glove.IsGesture(thumb, (int)(Fingers.Index | Fingers.TotallyBent), middle, ring, pinky);
                bool point = glove.IsGesture(thumb, (int)(Fingers.Index | Fingers.Straight), middle, ring, pinky);
                Console.WriteLine("  fist {0} point {1}", fist, point);
            }
            Console.WriteLine("buttons: left {0} middle {1} right {2}", glove.LeftButton, glove.MiddleButton, glove.RightButton);
            // Calibration and saving happen once, after all frames are printed.
            glove.CalibratePosition();
            glove.CalibrateSensors();
            glove.SaveSensors();
            Console.WriteLine("calibrated and saved");
        }
        return 0;
    }
}
