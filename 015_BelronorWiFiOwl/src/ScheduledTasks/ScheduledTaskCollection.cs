/*
 * Keeps an in-memory, name-keyed view of the scheduler tasks owned by this application, wrapping
 * each one in a category-specific ScheduledTask. The underlying TaskCollection comes from the
 * controller on first use and is released by Dispose. Ownership and category are both encoded in a
 * task's Creator string: "Wifi-Owl" followed by "(RG)" or "(USC)". The reload methods filter on
 * that string and createNewTask writes it. Create, save, rename and remove update the Hashtable
 * and the underlying collection together.
 */
using System;
using System.Collections;
using System.Web;
using Belronor.WiFiOwl.Agent;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.ScheduledTasks
{
    using global::Controller;
    public class ScheduledTaskCollection : IEnumerable, IDisposable
    {
        public static string CREATOR {get { return "Wifi-Owl"; }}
        public const string CREATOR_CATEGORY_RG = "(RG)";
        public const string CREATOR_CATEGORY_USC = "(USC)";
        
        private TaskCollection m_taskCollection = null;
        /// <summary>
        /// Maps task names to ScheduledTask wrappers; names stay unique because Hashtable.Add
        /// throws ArgumentException on a duplicate key.
        /// </summary>
        private Hashtable m_tasks = new Hashtable();

        public ScheduledTaskCollection(ScheduledTaskCategory cat)
        {
            reload(cat);
        }
        
        public ScheduledTaskCollection()
        {
            reload();
        }
        
        /// <summary>
        /// Loads tasks of every category by refreshing the underlying collection and rebuilding the
        /// map from scratch.
        /// </summary>
        public void reload()
        {
            _TaskCollection.refresh();
            m_tasks.Clear();
            foreach(string key in _TaskCollection)
            {
                Task t = _TaskCollection[key];
                // Matching "Wifi-Owl(" rather than the bare creator name skips tasks that carry no
                // category suffix.
                if (t.Creator.StartsWith(CREATOR+"("))
                {
                    // For example, Creator "Wifi-Owl(RG)" gives suffix "(RG)" from offset 8. An
                    // unknown suffix such as "(XY)" makes getCategoryFromSuffix throw, which ends
                    // the whole reload.
                    string suffix = t.Creator.Substring(CREATOR.Length);
                    m_tasks.Add(t.Name,_createScheduledTask(t,getCategoryFromSuffix(suffix)));
                }
            }
        }
        
        public void reload(ScheduledTaskCategory cat)
        {
            _TaskCollection.refresh();
            m_tasks.Clear();
            string suffix = getSuffixOfCategory(cat);
            foreach(string key in _TaskCollection)
            {
                Task t = _TaskCollection[key];
                // This is an exact match. For a category with no suffix, getSuffixOfCategory
                // returns null, so the comparison is against "Wifi-Owl" alone.
                if (t.Creator == CREATOR + suffix)
                {
                    m_tasks.Add(t.Name,_createScheduledTask(t,cat));
                }                                 
            }
        }

        public int Count
        {
            get { return m_tasks.Count; }
        }
        
        public ScheduledTask createNewTask(ScheduledTaskCategory cat, string name)
        {
            // If the name is already in the map, the Add at the end throws.
            _checkName(name);
            Task newTask = _TaskCollection.add(name,CREATOR+getSuffixOfCategory(cat));
            
            newTask.ApplicationName = _LauncherFilePath;
            newTask.WorkingDirectory = _LauncherFileWorkDir;
            // The launcher receives the task name as its argument, so a rename must rewrite this
            // command line (see saveTask).
            newTask.CommandLine = String.Format("\"-n={0}\"",name);
            newTask.setAccountInfo("",null);
            newTask.MaxRunTime = -1;
            // New tasks start disabled.
            newTask.Flags = Task.TaskFlags.DISABLED;
            
            m_tasks.Add(name,_createScheduledTask(newTask,cat));
            return m_tasks[name] as ScheduledTask;
        }
        
        public void saveTask(ScheduledTask stask, string name)
        {
            _checkName(name);
            
            // A rename rewrites the command line and account info, renames the task in the
            // underlying collection and re-keys the map; with an unchanged name the task is only
            // saved.
            if (name != stask.Name)
            {
                stask.Task.CommandLine = String.Format("\"-n={0}\"",name);
                stask.Task.setAccountInfo("",null);
                _TaskCollection.renameTask(stask.Task,name);
                m_tasks.Remove(stask.Name);
                m_tasks.Add(name,stask);
                stask.Name = name;
            }
            else
                stask.Task.save();
        }
        
        public void saveTask(ScheduledTask stask)
        {
            _checkName(stask.Name);
            // Passing the task's own name always takes the plain save branch.
            saveTask(stask,stask.Name);
        }
        
        public void removeTask(string name)
        {
            // Hashtable.Remove ignores a name that is not present.
            m_tasks.Remove(name);
            _TaskCollection.remove(name);
        }
        
        public ScheduledTask getTask(string name)
        {
            // Returns null when no task with this name was loaded.
            return m_tasks[name] as ScheduledTask;
        }

        public string buildNewTaskName(string pattern)
        {
            return _TaskCollection.buildNewTaskName(pattern);
        }
        
        private string _LauncherFilePath
        {
            get
            {
                return HttpRuntime.BinDirectory+"wiFiTaskLauncher.exe";
            }
        }
        
        private string _LauncherFileWorkDir
        {
            get
            {
                return HttpRuntime.BinDirectory;
            }
        }
        
        private TaskCollection _TaskCollection
        {
            get
            {
                // The collection is created on first access; Dispose releases it only if it was
                // created.
                if (m_taskCollection == null)
                {
                    Controller ctrl = (Manager.getController() as Controller);
                    m_taskCollection = ctrl.createScheduledTasksCollection();
                }
                return m_taskCollection;
            }
        }
        
        public static string getSuffixOfCategory(ScheduledTaskCategory cat)
        {
            if (cat == ScheduledTaskCategory.ReportGeneration)
                return CREATOR_CATEGORY_RG;
            else if (cat == ScheduledTaskCategory.UpdateSiteContent)
                return CREATOR_CATEGORY_USC;
            // Any other category has no suffix.
            return null;
        }
        
        public static ScheduledTaskCategory getCategoryFromSuffix(string suffix)
        {
            if (CREATOR_CATEGORY_RG == suffix)
                return ScheduledTaskCategory.ReportGeneration;
            else if (CREATOR_CATEGORY_USC == suffix)
                return ScheduledTaskCategory.UpdateSiteContent;
            throw new FatalException("Invalid suffix");
        }
        
        private ScheduledTask _createScheduledTask(Task task, ScheduledTaskCategory cat)
        {
            switch(cat)
            {
                case ScheduledTaskCategory.ReportGeneration:
                    return new ReportGenerationScheduledTask(task);
                case ScheduledTaskCategory.UpdateSiteContent:
                    return new UpdateSiteContentScheduledTask(task);
            }
            // Any category other than the two handled yields null.
            return null;
        }
        
        private void _checkName(string name)
        {
            // Rejects names containing any of < > : " \ /; for example, "a/b" throws a
            // SoftException whose message lists these characters joined by "', '".
            char[]invChars = new char[]{'<','>',':','"','\\','/'};
            if (name.IndexOfAny(invChars) != -1)
            {
                throw new SoftException(
                    "Invalid task name. It couldn't include symbols '{0}'",
                    Utils.Str.concat(invChars,"', '")
                );
            }
        }
            
        public IEnumerator GetEnumerator()
        {
            // Enumerates the ScheduledTask values in Hashtable order, not sorted by name.
            return m_tasks.Values.GetEnumerator();
        }
        
        public void Dispose()
        {
            if (m_taskCollection != null)
            {
                ((IDisposable)m_taskCollection).Dispose();
            }
        }
    }
}
