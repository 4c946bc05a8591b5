/*
 * Runs the X10_Status form as a single instance, using a process lock named after the assembly. If
 * another copy already holds the lock, that copy is brought to the foreground instead. Otherwise
 * the form runs with a thread message filter that is installed only for its lifetime.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using SingleInstance;

namespace x10status
{
	static class Program
	{
		static readonly String assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			using (ProcessLock p = new ProcessLock(assemblyName))
			{
				if (p.AlreadyExists) {
					p.SetForeground();
					Console.WriteLine("Exiting on Process Lock");
				} else {
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					using (X10_Status x10 = new X10_Status()) {
						IMessageFilter mf = new ThreadMessageFilter(x10);
						Application.AddMessageFilter(mf);
						try {
							// The finally block removes the filter even if Run throws, before the
							// form is disposed.
							Application.Run(x10);
						} finally {
							Application.RemoveMessageFilter(mf);
						}
					}
				}
			}
		}
	}
}
