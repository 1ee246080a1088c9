using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

// Windows Forms is not thread-safe: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Runs a program as its own Main builds it, and reads and drives its private parts.
static class Program
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	// Starts the program's Main and runs the script from a timer inside its render loop; then closes
	// the window, which must end Main.
	public static void Run(Type program, Action<Form> script)
	{
		ExceptionDispatchInfo failure = null;
		Timer timer = new Timer { Interval = 50 };
		timer.Tick += delegate
		{
			timer.Stop();
			Form form = Application.OpenForms[0];
			try
			{
				script(form);
			}
			catch (Exception e)
			{
				failure = ExceptionDispatchInfo.Capture(e);
			}
			form.Close();
		};
		timer.Start();
		program.GetMethod("Main", Any).Invoke(null, null);
		timer.Dispose();
		if (failure != null)
			failure.Throw();
	}

	// Does open(), and answers the dialog it shows from inside its modal loop: puts value into the
	// dialog's field, if one is named, and presses its button. Returns whether a dialog was shown.
	public static bool Answer(CommonDialog dialog, Action open, string button, string field = null, object value = null)
	{
		bool shown = false;
		if (dialog is FileDialog)
			((FileDialog)dialog).InitialDirectory = folder;
		Timer timer = new Timer { Interval = 50 };
		timer.Tick += delegate
		{
			if (!Get<Form>(dialog, "form").Visible)
				return;
			timer.Stop();
			shown = true;
			if (value is Color)
				Get<Control>(dialog, field).BackColor = (Color)value;
			else if (field != null)
				Get<Control>(dialog, field).Text = (string)value;
			Get<Button>(dialog, button).PerformClick();
		};
		timer.Start();
		open();
		timer.Dispose();
		return shown;
	}

	public static T Get<T>(object o, string name)
	{
		for (Type t = o.GetType(); ; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, Any);
			if (f != null)
				return (T)f.GetValue(o);
		}
	}

	public static object Call(object o, string name, params object[] args)
	{
		return o.GetType().GetMethod(name, Any).Invoke(o, args);
	}

	// The tests' own folder for their files, where the file dialogs open: a folder such as /tmp can
	// hold pipes, which Mono's file dialog hangs on.
	static string folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "terrain-tests")).FullName;

	static int files;

	public static string TerrainFile(string text)
	{
		string path = System.IO.Path.Combine(folder, ++files + ".tri");
		System.IO.File.WriteAllText(path, text);
		return path;
	}
}
