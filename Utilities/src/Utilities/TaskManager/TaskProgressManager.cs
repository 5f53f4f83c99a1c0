/*
 * Runs the queued tasks one at a time, in list order, on a single worker thread. Each pass
 * refreshes every task's state until it reaches one that is running, which it waits on, or
 * waiting, which it starts; it then sleeps 10 ms and polls again. Errors reach listeners through
 * ErrorOccured, whose handler is attached just before a task starts. When a pass finds nothing
 * running or waiting, TasksFinished is raised.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using Utilities.Annotations;
using Utilities.TaskManager.Task;

#endregion

namespace Utilities.TaskManager
{
	public class TaskProgressManager : ITaskOwner, INotifyPropertyChanged
	{
		private readonly ObservableCollection<Task.Task> _tasks = new ObservableCollection<Task.Task>();
		public string Name { get { return "TaskProgressManager"; } }

		private readonly ReadOnlyObservableCollection<Task.Task> _readOnlyTasks;
		public ReadOnlyObservableCollection<Task.Task> Tasks { get { return _readOnlyTasks; } }

		private Thread _thread;
		private bool _started;
		public bool Started { get { return _started; } }

		public TaskProgressManager()
		{
			_readOnlyTasks = new ReadOnlyObservableCollection<Task.Task>(_tasks);
		}

		public void AddTask([NotNull] Task.Task task)
		{
			if(task == null) throw new ArgumentNullException("task");
			// Owner marks membership, so a task belongs to at most one manager and adding it a
			// second time throws.
			if(task.Owner != null) throw new ArgumentException("task already added");

			task.Owner = this;
			lock(_tasks) _tasks.Add(task);
		}

		public void RemoveTask(Task.Task task)
		{
			lock(_tasks) _tasks.Remove(task);
		}

		private void DoWork()
		{
			var run = true;
			while(run)
			{
				var somethingGoingOn = false;
				Task.Task[] snapshot;
				lock(_tasks)
				{
					snapshot = new Task.Task[_tasks.Count];
					_tasks.CopyTo(snapshot, 0);
				}
				foreach(var task in snapshot)
				{
					task.UpdateTaskState();
					var ts = task.TaskState;
					if(ts == TaskState.RUNNING)
					{
						somethingGoingOn = true;
						break;
					}

					// Returning here leaves the loop without raising TasksFinished, so no later
					// task in the list is started.
					if(ts == TaskState.ERROR)
						return;

					if(ts == TaskState.WAITING)
					{
						task.ErrorOccured += task_ErrorOccured;
						task.Start();
						task.UpdateTaskState();
						somethingGoingOn = true;
						App.DoEvents();
						break;
					}

					// A finished task drops the handler here on every pass; removing a handler
					// that is no longer attached has no effect.
					if(ts == TaskState.DONE)
						task.ErrorOccured -= task_ErrorOccured;
				}

				if(somethingGoingOn) Thread.Sleep(10);
				else run = false;
			}
			OnTasksFinished();
		}

		private void task_ErrorOccured(Task.Task task, Exception ex)
		{
			task.ErrorOccured -= task_ErrorOccured;
			OnErrorOccured(task, ex);
		}

		public void Start()
		{
			// Start works once per instance, because the flag is never reset.
			if(Started) throw new InvalidOperationException("TaskProgressManager already started");
			_started = true;

			_thread = new Thread(DoWork);
			_thread.Name = "TaskProgressManager_DoWork";
			_thread.Start();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event Action<Task.Task, Exception> ErrorOccured;
		public event Action TasksFinished;

		protected virtual void OnTasksFinished()
		{
			var handler = TasksFinished;
			if(handler != null) handler();
		}

		protected virtual void OnErrorOccured(Task.Task task, Exception ex)
		{
			var handler = ErrorOccured;
			if(handler != null) handler(task, ex);
		}

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if(handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
