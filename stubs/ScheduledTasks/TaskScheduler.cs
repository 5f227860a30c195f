// Stand-in, not product code: Task, TaskCollection and Trigger wrapped the Windows Task Scheduler,
// which does not exist here. This keeps each task (creator, command line, data, triggers) in one
// XML file "<name>.xml" in a store folder shared by the web application and wiFiTaskLauncher:
// appSetting "scheduled_tasks_dir" (a relative path counts from the folder above bin), by default
// "ScheduledTasks" beside bin. Nothing here fires the triggers: running the task's program (its
// ApplicationName) takes the scheduler's place, and the task's run time is stamped when it opens the task.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Belronor.WiFiOwl.ScheduledTasks
{
	public class TaskCollection : MarshalByRefObject, IEnumerable, IDisposable
	{
		private string m_dir;

		public TaskCollection()
		{
			// The web application's base is the folder above bin, the launcher's is bin itself.
			string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath ?? "", "..");
			m_dir = Path.GetFullPath(Path.Combine(root, ConfigurationManager.AppSettings["scheduled_tasks_dir"] ?? "ScheduledTasks"));
			Directory.CreateDirectory(m_dir);
		}

		internal static string file(string dir, string name)
		{
			return Path.Combine(dir, name + ".xml");
		}

		/// <summary>Null when no task has this name.</summary>
		public Task this[string name]
		{
			get
			{
				if (!File.Exists(file(m_dir, name)))
					return null;
				Task task;
				using (StreamReader reader = File.OpenText(file(m_dir, name)))
					task = (Task)Task.s_xml.Deserialize(reader);
				task.Name = name;
				task.m_dir = m_dir;
				// The scheduler stamps the most recent run time when it starts the task's program.
				Assembly entry = Assembly.GetEntryAssembly();
				if (entry != null && !string.IsNullOrEmpty(task.ApplicationName)
					&& Path.GetFullPath(task.ApplicationName) == Path.GetFullPath(entry.Location))
				{
					task.LastRunTime = DateTime.Now;
					task.save();
				}
				return task;
			}
		}

		/// <summary>Enumerates the task names (a list, so that it can cross remoting).</summary>
		public IEnumerator GetEnumerator()
		{
			ArrayList names = new ArrayList();
			foreach (string f in Directory.GetFiles(m_dir, "*.xml"))
				names.Add(Path.GetFileNameWithoutExtension(f));
			return names.GetEnumerator();
		}

		/// <summary>Lookup and enumeration read the folder each time, so there is nothing to reload.</summary>
		public void refresh() {}

		/// <summary>The new task is written by its save().</summary>
		public Task add(string name, string creator)
		{
			if (File.Exists(file(m_dir, name)))
				throw new ArgumentException("Task '" + name + "' already exists");
			return new Task { Name = name, Creator = creator, m_dir = m_dir };
		}

		/// <summary>Saves the task under the new name and drops the old file.</summary>
		public void renameTask(Task task, string name)
		{
			string old = task.Name;
			task.Name = name;
			task.save();
			if (old != name)
				File.Delete(file(m_dir, old));
		}

		public void remove(string name)
		{
			File.Delete(file(m_dir, name));
		}

		/// <summary>The pattern itself when free, else "pattern (2)", "pattern (3)" ...</summary>
		public string buildNewTaskName(string pattern)
		{
			string name = pattern;
			for (int i = 2; File.Exists(file(m_dir, name)); i++)
				name = pattern + " (" + i + ")";
			return name;
		}

		public void Dispose() {}
	}

	[Serializable]
	public class Task
	{
		[Flags] public enum TaskFlags { DISABLED = 4 }
		public enum Status { Ready, Disabled, Unknown, Running, Queued, NoMoreRuns, NotScheduled, HasntRunYet, EventTrigger }

		internal static XmlSerializer s_xml = new XmlSerializer(typeof(Task));
		internal string m_dir;

		[XmlIgnore] public string Name { get; internal set; }
		public string Creator { get; set; }
		public string ApplicationName { get; set; }
		public string WorkingDirectory { get; set; }
		public string CommandLine { get; set; }
		public string Data { get; set; }
		public string Comment { get; set; }
		public string AccountName { get; set; }
		public int MaxRunTime { get; set; }
		public TaskFlags Flags { get; set; }
		public DateTime LastRunTime { get; set; }
		public int ExitCode { get; set; }
		public TriggerCollection Triggers { get; } = new TriggerCollection();

		/// <summary>Never: nothing here fires the triggers.</summary>
		public DateTime NextRunTime { get { return DateTime.MinValue; } }

		public Status State { get { return (Flags & TaskFlags.DISABLED) != 0 ? Status.Disabled : Status.Ready; } }

		/// <summary>A null password means the system account; it is not kept.</summary>
		public void setAccountInfo(string account, string password)
		{
			AccountName = account;
		}

		public void save()
		{
			using (StreamWriter writer = new StreamWriter(TaskCollection.file(m_dir, Name)))
				s_xml.Serialize(writer, this);
		}
	}

	[Serializable]
	public class TriggerCollection : List<Trigger>
	{
		public Trigger add()
		{
			Trigger trigger = new Trigger();
			Add(trigger);
			return trigger;
		}
	}

	[Serializable]
	public class Trigger
	{
		public enum Type { Daily, Weekly, MonthlyDate, MonthlyDOW }
		[Flags] public enum TriggerFlag { Disabled = 4 }
		[Flags] public enum DOW { Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64 }
		[Flags] public enum Month { January = 1, February = 2, March = 4, April = 8, May = 16, June = 32, July = 64, August = 128, September = 256, October = 512, November = 1024, December = 2048 }
		public enum WhichWeek { First, Second, Third, Fourth, Last }

		public Type TriggerType { get; set; }
		public TriggerFlag Flags { get; set; }
		public DateTime BeginDay { get; set; }
		public DateTime StartTime { get; set; }
		public ushort DaysInterval { get; set; }
		public ushort WeeksInterval { get; set; }
		public DOW Weekly_DOWs { get; set; }
		public uint Monthly_Day { get; set; }
		public WhichWeek Monthly_WhichWeek { get; set; }
		public DOW Monthly_DOW { get; set; }
		public Month Monthly_Months { get; set; }

		/// <summary>For example "At 08:30 every 1 day(s), starting 03/15/2024".</summary>
		public string Text
		{
			get
			{
				string when;
				switch (TriggerType)
				{
					case Type.Daily: when = string.Format("every {0} day(s)", DaysInterval); break;
					case Type.Weekly: when = string.Format("every {0} of every {1} week(s)", Weekly_DOWs, WeeksInterval); break;
					case Type.MonthlyDate: when = string.Format("on day {0} of {1}", Monthly_Day, Monthly_Months); break;
					default: when = string.Format("on the {0} {1} of {2}", Monthly_WhichWeek, Monthly_DOW, Monthly_Months); break;
				}
				return string.Format("At {0:HH:mm} {1}, starting {2:MM'/'dd'/'yyyy}", StartTime, when, BeginDay);
			}
		}

		/// <summary>The trigger lives in its task and is written by the task's save().</summary>
		public void update() {}
	}
}
