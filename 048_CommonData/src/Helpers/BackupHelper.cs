/*
 * Keeps encrypted backup files of the session list and the journal in one folder and loads them
 * back after a restart. Initialize creates a one-shot timer that runs Backup on the UI dispatcher
 * when the application is idle. WriteAsync writes each item on a background worker, then re-arms
 * the timer while AutoBackup is on. Changes to the session collection and to the journal delete
 * the matching files, unless suppression is active. The public members lock on the instance, and
 * m_hasBackup records whether any `*.ba?` file is thought to exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Common.Interfaces;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;
using Common.SuiteTools;
using Common.Data.Common;

namespace Common.Data.Helpers
{
  public partial class BackupHelper: PropertyChangeHelper, IDisposable, ISuppressable
  {
    private string m_name;
    private string m_path;
    private bool m_hasBackup;
    private Timer m_backupTimer;
    private bool m_autoBackup;
    /// <summary>
    /// Delay in milliseconds before each one-shot timer run. It is not a repeating period.
    /// </summary>
    private int m_backupInterval = 10000;
    /// <summary>
    /// Nesting counter rather than a flag, so suppression stays on until every Suppress(true) has
    /// been matched by a Suppress(false).
    /// </summary>
    private int m_suppressed;
    private readonly IObservableCollection<ISession> m_sessions;
    private IJournal m_journal;
    /// <summary>
    /// The sessions collection is subscribed to here and is never unsubscribed in this class.
    /// Assigning through the Journal property runs ReplaceProperty for the initial journal as well.
    /// </summary>
    public BackupHelper(IObservableCollection<ISession> sessions, IJournal journal, int backupTimeMs = 10000)
    {
      m_sessions = sessions;
      m_sessions.CollectionChanged += OnSessionsCollectionChanged;
      Journal = journal;
      m_backupInterval = backupTimeMs;
    }

    public BackupHelper(IObservableCollection<ISession> sessions, int backupTimeMs = 10000)
      : this(sessions, null, backupTimeMs)
    {
    }

    /// <summary>
    /// Chains through the other constructors with a null journal. Note that its default interval is
    /// 5000 ms, not 10000 ms.
    /// </summary>
    public BackupHelper(IObservableCollection<ISession> sessions, string name = "", string path = ".", bool autoBackup = false, int backupTimeMs = 5000)
      : this(sessions, backupTimeMs)
    {
      Initialize(name, path, autoBackup);
    }

    public IJournal Journal
    {
      get => m_journal;
      // OnJournalPropertyChanged is handed to ReplaceProperty together with the new journal. The
      // handler reacts only to HasData changes.
      set => ReplaceProperty(value, ref m_journal, OnJournalPropertyChanged);
    }

    /// <summary>
    /// Example: two calls with true and one with false leave the count at 1, so the object is still
    /// suppressed. Extra calls with false stop at 0. The notify argument is not read.
    /// </summary>
    public void Suppress(bool suppress, bool notify=true)
    {
      if (suppress)
      {
        m_suppressed++;
      }
      else
      {
        if (m_suppressed > 0)
        {
          m_suppressed--;
        }
      }
    }

    public bool IsSuppressed => m_suppressed>0;

    /// <summary>
    /// Deletes backup files for sessions that leave the collection. Add and Move keep all files.
    /// </summary>
    private void OnSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      if (IsSuppressed)
      {
        return;
      }
      switch (args.Action)
      {
        case NotifyCollectionChangedAction.Remove:
        case NotifyCollectionChangedAction.Replace:
          // The tag is only the module id, so this deletes that module's files for every earside.
          foreach (ISession session in args.OldItems)
          {
            ClearBackup(session.ModuleId);
          }
          // Jumps to the empty Add case, so Remove and Replace do not go on to the Reset clearing.
          goto case NotifyCollectionChangedAction.Add;
        case NotifyCollectionChangedAction.Reset:
          // Reset deletes every backup except files containing ".Journal.". The journal is backed
          // up separately from the session list.
          ClearBackup(null, TagJournal);
          break;
        case NotifyCollectionChangedAction.Add:
        case NotifyCollectionChangedAction.Move:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void OnJournalPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // Only a journal that reports it no longer holds data causes its backup file to be deleted.
      var isReset = args.PropertyName == nameof(Journal.HasData) && Journal != null && !Journal.HasData;
      if (isReset)
      {
        ClearBackup(TagJournal);
      }
    }

    /// <summary>
    /// Initialize the backup functionality.
    /// </summary>
    /// <param name="name">Base file name</param>
    /// <param name="path">File path</param>
    /// <param name="autoBackup">Automatic backup on/off</param>
    public void Initialize(string name = "", string path = ".", bool autoBackup = false)
    {
      // Stops the timer first, if one exists, so no backup can run while the name and path are
      // being replaced.
      AutoBackup = false;
      m_name = name;
      m_path = path;
      lock (this)
      {
        if (m_backupTimer == null)
        {
          // Created without a due time, so it stays idle until AutoBackup arms it. A second
          // Initialize call reuses the existing timer.
          m_backupTimer = new Timer(cb =>
          {
            // The timer fires on a pool thread, so Backup is posted to the UI dispatcher at idle
            // priority.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
              Backup();
            }), DispatcherPriority.ApplicationIdle);
          });
        }
        // Test if there are backups
        try
        {
          // Sets the field directly, so no change notification is raised. If the folder cannot be
          // read, the previous value is kept.
          m_hasBackup = Directory.Exists(path) && Directory.EnumerateFiles(path, "*.ba?").Any();
        }
        catch
        {
          // Ignore
        }

        // Setting AutoBackup to true arms the timer for one interval.
        if (autoBackup)
        {
          AutoBackup = autoBackup;
        }
      }
    }

    /// <summary>
    /// Close the backup module, disable the timer.
    /// Clears the backup if indicated.
    /// To disable auto backup, set the AutoBackup to false instead.
    /// </summary>
    /// <param name="clearBackup">Clear existing backups</param>
    public void Close(bool clearBackup = false)
    {
      lock (this)
      {
        if (m_backupTimer != null)
        {
          // Disposing stops further runs. A worker that is already running finds the timer null
          // and does not re-arm.
          m_backupTimer.Dispose();
          m_backupTimer = null;
        }
        if (clearBackup)
        {
          ClearBackup();
        }
      }
    }

    private void WriteAsync<T>(IList<T> collection) where T : IObservableData, IBackupable
    {
      BackgroundWorker backupWorker = new BackgroundWorker();
      backupWorker.DoWork += (s, a) =>
        {
          try
          {
            FileHelper.CreateDirectory(m_path, false);

            foreach (T data in collection)
            {
              string file;
              if (data is ISession session)
              {
                // File names follow the pattern name.moduleId.earside, and the private LoadBackup
                // relies on this dot layout.
                file = Path.Combine(m_path,  m_name + "." + session.ModuleId + "." + session.Earside);
              }
              else if (data is IJournal journal)
              {
                file = Path.Combine(m_path, m_name + "." + TagJournal);
              }
              else
              {
                throw new Exception("BackupHelper: Unknown object");
              }

              // Open data stream
              using (Stream stream = new CryptoStream(new FileStream(file + ".ba2", FileMode.Create, FileAccess.Write), SuiteProps.Configuration.EncryptorTransform, CryptoStreamMode.Write))
              {
                // HasBackup is set from the worker thread as soon as the first stream has been
                // written.
                data.SaveBackup(stream);
                stream.Close();
                HasBackup = true;
              }
              // The new data goes to .ba2 and replaces .bak only after it is complete. A write
              // that fails leaves the old .bak intact and possibly a stray .ba2.
              File.Delete(file + ".bak");
              File.Move(file + ".ba2", file + ".bak");
            }
          }
          catch (Exception exc)
          {
            // One failure, including an unknown item type, is logged and ends the loop, so later
            // items in that run are not written.
            ErrorLogger.Log("Recovery", exc);
          }
        };
      backupWorker.RunWorkerCompleted += (s, a) =>
        {
          lock (this)
          {
            if (m_autoBackup)
            {
              // Re-arms only after the write finishes, so two runs never overlap. Each run
              // restarts the countdown from BackupInterval.
              m_backupTimer?.Change(m_backupInterval, -1);
            }
          }
        };

      backupWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Backup data
    /// </summary>
    public void Backup()
    {
      // Runs the backup overloads defined elsewhere in this partial class for the session list and
      // the journal.
      Backup(m_sessions, false);
      if (Journal != null)
      {
        Backup(Journal);
      }
    }

    public void ClearBackup()
    {
      try
      {
        lock (this)
        {
          // When HasBackup is false, no file is touched, even if files exist on disk.
          if (HasBackup)
          {
            foreach (var file in Directory.EnumerateFiles(m_path, "*.ba?"))
            {
              File.Delete(file);
            }
            HasBackup = false;
          }
        }
      }
      catch (Exception exc)
      {
        ErrorLogger.Log("Recovery", exc.ToString());
      }
    }

    private void ClearBackup(string tagInclude, string tagExclude = null)
    {
      try
      {
        lock (this)
        {
          if (HasBackup)
          {
            // Starts as false and returns to true when any file is kept, so the flag ends up
            // reflecting what remains. Only the field is written.
            m_hasBackup = false;
            foreach (var file in Directory.EnumerateFiles(m_path, "*.ba?"))
            {
              // Example: tagInclude "Journal" matches "name.Journal.bak" through ".Journal.". A
              // null include matches every file, and tagExclude then protects the matching files.
              bool delete = tagInclude == null || Path.GetFileName(file).IndexOf("." + tagInclude + ".", StringComparison.CurrentCultureIgnoreCase) >= 0;
              if (delete && tagExclude != null)
              {
                delete = Path.GetFileName(file).IndexOf("." + tagExclude + ".", StringComparison.CurrentCultureIgnoreCase) < 0;
              }
              if (delete)
              {
                File.Delete(file);
                continue;
              }
              m_hasBackup = true;
            }
          }
        }
      }
      catch (Exception exc)
      {
        ErrorLogger.Log("Recovery", exc);
      }
    }

    public void ClearBackup(ModuleId moduleId)
    {
      // Uses the enum name as the tag, matching the second part of session file names.
      ClearBackup(moduleId.ToString());
    }

    private const string TagJournal = "Journal";

    private bool LoadBackup(IList<ISession> sessions, string fileMask, List<(ModuleId moduleId, Earside earside)> loadedData)
    {
      bool hasBackupData = false;
      try
      {
        foreach (var file in Directory.EnumerateFiles(m_path, fileMask))
        {
          var fileNames = Path.GetFileName(file)?.Split('.');

          // Files are split at dots, so part 1 must parse as a ModuleId and part 2 as an Earside.
          // A base name that contains a dot shifts these parts. Pairs already in loadedData are
          // skipped.
          if (fileNames != null && 1 < fileNames.Length &&
          Enum.TryParse(fileNames[1], out ModuleId moduleId) &&
          2 < fileNames.Length &&
          Enum.TryParse(fileNames[2], out Earside earside) &&
          !loadedData.Contains((moduleId, earside)))
          {
            ISession session = sessions.FirstOrDefault(n => n.ModuleId == moduleId && n.Earside == earside);
            if (session == null)
            {
              // A backup with no open session creates one through the database, if available, and
              // adds it to the list.
              session = DatabaseManager.Database?.CreateSession(moduleId, earside);
              if (session != null)
              {
                sessions.Add(session);
              }
            }
            if (session != null)
            {
              try
              {
                using (Stream stream = new CryptoStream(new FileStream(file, FileMode.Open, FileAccess.Read), SuiteProps.Configuration.DecryptorTransform, CryptoStreamMode.Read))
                {
                  if (session.LoadBackup(stream))
                  {
                    loadedData.Add((moduleId, earside));
                  }
                }
                // Counts as found once the stream was read without an exception, even if
                // session.LoadBackup returned false.
                hasBackupData = true;
              }
              catch (Exception exc)
              {
                ErrorLogger.Log("Recovery", exc);
              }
            }
          }
        }
      }
      catch (Exception exc)
      {
        ErrorLogger.Log("Recovery", exc);
      }
      return hasBackupData;
    }

    private bool LoadBackup(IJournal journal, string fileMask)
    {
      if (journal == null)
      {
        return false;
      }

      bool hasBackupData = false;
      try
      {
        foreach (var file in Directory.EnumerateFiles(m_path, fileMask))
        {
          var fileNames = Path.GetFileName(file)?.Split('.');

          if (fileNames != null && 1 < fileNames.Length)
          {
            // Open data stream
            using (Stream stream = new CryptoStream(new FileStream(file, FileMode.Open, FileAccess.Read), SuiteProps.Configuration.DecryptorTransform, CryptoStreamMode.Read))
            {
              // Each matching file overwrites the result, so the return value reflects the last
              // file read.
              hasBackupData = journal.LoadBackup(stream);
            }
          }
        }
      }
      catch (Exception exc)
      {
        ErrorLogger.Log("Recovery", exc);
      }
      return hasBackupData;
    }

    /// <summary>
    /// Load data from the backup files.
    /// </summary>
    /// <param name="sessions">Sessions to load data into</param>
    /// <returns>True: Successfull</returns>
    public bool LoadBackup(IList<ISession> sessions)
    {
      lock (this)
      {
        bool hasBackupData = false;
        List<(ModuleId moduleId, Earside earside)> loadedData = new List<(ModuleId moduleId, Earside earside)>();
        // .ba2 files are read first because a leftover .ba2 comes from a write that never reached
        // the rename. A pair loaded from it is not reloaded from its .bak.
        if (LoadBackup(sessions, "*.ba2", loadedData))
        {
          hasBackupData = true;
        }
        if (LoadBackup(sessions, "*.bak", loadedData))
        {
          hasBackupData = true;
        }
        return hasBackupData;
      }
    }

    /// <summary>
    /// Load journal data from the backup files.
    /// </summary>
    /// <param name="journal">The journal to load data from backup into</param>
    /// <returns>True: Successfull</returns>
    public bool LoadBackup(IJournal journal)
    {
      bool hasBackupData = false;
      if (journal != null)
      {
        if (LoadBackup(journal, "*.Journal.ba2"))
        {
          hasBackupData = true;
        }
        // Unlike the sessions case, nothing prevents the .bak from loading over a journal already
        // restored from .ba2.
        if (LoadBackup(journal, "*.Journal.bak"))
        {
          hasBackupData = true;
        }
      }
      return hasBackupData;
    }

    public bool HasBackup
    {
      get => m_hasBackup;
      private set => SetProperty(value, ref m_hasBackup);
    }

    public int BackupInterval
    {
      get => m_backupInterval;
      // A new value only takes effect the next time the timer is armed. A countdown that has
      // already started is not changed.
      set => SetProperty(value, ref m_backupInterval);
    }

    public bool AutoBackup
    {
      get => m_autoBackup;
      set
      {
        if (SetProperty(value, ref m_autoBackup))
        {
          // Does nothing to the timer if this runs before Initialize creates it, or after Close.
          m_backupTimer?.Change(m_autoBackup ? m_backupInterval : -1, -1);
        }
      }
    }

    public void Dispose()
    {
      // Stops the timer but keeps the files on disk, so they can still be recovered.
      Close();
    }
  }
}
