using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;
using Xunit.Runner.InProc.SystemConsole;

// Windows Forms wants its forms on one thread, one test at a time.
[assembly: Xunit.v3.Parallelization(Mode = Xunit.Sdk.ParallelMode.None)]

namespace Tests
{
	/// <summary>
	/// Starts a program the way its Main does and reaches its private members by reflection.
	/// </summary>
	static class Program
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		/// <summary>
		/// The runner's own Run queues a watchdog that starts a timer while Mono shuts down, and
		/// Mono then aborts now and again; its entry point alone runs the tests.
		/// </summary>
		public static int Main(string[] args)
		{
			using (ConsoleRunner runner = new ConsoleRunner(args))
				return runner.EntryPoint(null, null).GetAwaiter().GetResult();
		}

		public static T Start<T>(T form) where T : Form
		{
			Assert.True((bool)Call(form, "InitializeGraphics"));
			return form;
		}

		public static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, All).GetValue(o); }
		public static void Set(object o, string field, object value) { o.GetType().GetField(field, All).SetValue(o, value); }
		public static object Call(object o, string method, params object[] args) { return o.GetType().GetMethod(method, All).Invoke(o, args); }
		public static void Render(Form f) { Call(f, "Render"); }
		public static Device Device(Form f) { return Get<Device>(f, "device"); }
		public static Vector3 Light(Form f) { return Device(f).Lights[0].Position; }
		public static T[] Lock<T>(Form f, string buffer) { return (T[])Get<VertexBuffer>(f, buffer).Lock(0, 0); }

		public static void Near(Vector3 expected, Vector3 actual)
		{
			float tolerance = 0.001f * Math.Max(1, Math.Max(Math.Abs(expected.X), Math.Max(Math.Abs(expected.Y), Math.Abs(expected.Z))));
			Assert.True(Math.Abs(expected.X - actual.X) <= tolerance && Math.Abs(expected.Y - actual.Y) <= tolerance && Math.Abs(expected.Z - actual.Z) <= tolerance,
				string.Format("expected ({0}, {1}, {2}), got ({3}, {4}, {5})", expected.X, expected.Y, expected.Z, actual.X, actual.Y, actual.Z));
		}

		public static Vector3 Extruded(Vector3 point, Vector3 light) { return 1000.0f * (point - light) + light; }

		/// <summary>
		/// Runs the program's own Main. The first timer tick presses 'a', the second looks whether
		/// the window is still open and the loop went on, then presses Escape; a third tick means
		/// Escape left the window open, and closes it.
		/// </summary>
		public static string RunMain(Type program, Func<Form, object> progress)
		{
			string seen = "";
			object before = null;
			int ticks = 0;
			using (Timer timer = new Timer { Interval = 200 })
			{
				timer.Tick += (s, e) =>
				{
					Form form = Application.OpenForms.Cast<Form>().Last(f => f.GetType() == program);
					switch (++ticks)
					{
						case 1:
							before = progress(form);
							Call(form, "OnKeyPress", new KeyPressEventArgs('a'));
							break;
						case 2:
							seen += form.Created ? "open after a; " : "closed after a; ";
							seen += Equals(before, progress(form)) ? "loop stood still" : "loop ran";
							Call(form, "OnKeyPress", new KeyPressEventArgs((char)27));
							break;
						default:
							seen += "; open after Escape";
							form.Close();
							break;
					}
				};
				timer.Start();
				program.GetMethod("Main", All).Invoke(null, null);
			}
			return seen;
		}
	}
}
