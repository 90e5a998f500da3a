/*
 * Runs an action on a BackgroundWorker thread, once per Start, and passes it an
 * ICancellationRequester to poll. Cancel only sets the worker's pending flag, so the action must
 * check CancellationRequested to stop early. Exceptions from the action go to
 * BackgroundThreadException, or to Debug.LogException when no handler is attached.
 */
using System;
using System.ComponentModel;
using UnityEngine;

namespace PelnoNor.Utils
{
	public class BackgroundThreadRunner
	{
		/// <summary>
		/// Reports false on every read.
		/// </summary>
		public sealed class UnusedCancellationRequester : ICancellationRequester
		{
			public bool CancellationRequested
			{
				get { return false; }
			}
		}

		public interface ICancellationRequester
		{
			bool CancellationRequested { get; }
		}

		public delegate void BackgroundThreadExceptionEventHandler(object sender, Exception ex);

		private readonly Action<ICancellationRequester> _action;
		private BackgroundWorker _worker;

		public BackgroundThreadRunner(Action<ICancellationRequester> action)
		{
			_action = action;
		}

		public event BackgroundThreadExceptionEventHandler BackgroundThreadException;
		public bool IsRunning { get; private set; }

		public void Start()
		{
			// IsRunning turns false only when DoWork finishes, so calling Start right after Cancel
			// still throws until the action has returned.
			if (IsRunning) throw new Exception("The background thread runner is allready running");
			IsRunning = true;
			_worker = new BackgroundWorker {WorkerReportsProgress = false, WorkerSupportsCancellation = true};
			_worker.DoWork += DoWork;
			_worker.RunWorkerAsync();
		}

		public void Cancel()
		{
			if (_worker != null)
			{
				_worker.CancelAsync();
				// Dropping the reference makes a second Cancel do nothing.
				_worker = null;
			}
		}

		private void DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				_action(new BackgroundWorkerWrapper((BackgroundWorker) sender));
			}
			catch (Exception ex)
			{
				if (BackgroundThreadException != null)
				{
					// The handler runs on the worker thread, not on Unity's main thread.
					BackgroundThreadException(this, ex);
				}
				else
				{
					Debug.LogException(ex);
				}
			}
			finally
			{
				// Reached after an exception too, also one thrown by a handler, so a failed run can
				// be started again.
				IsRunning = false;
			}
		}

		private class BackgroundWorkerWrapper : ICancellationRequester
		{
			private readonly BackgroundWorker _worker;

			public BackgroundWorkerWrapper(BackgroundWorker worker)
			{
				_worker = worker;
			}

			public bool CancellationRequested
			{
				get { return _worker.CancellationPending; }
			}
		}
	}
}
