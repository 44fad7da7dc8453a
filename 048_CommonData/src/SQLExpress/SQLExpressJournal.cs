/*
 * Journal entry stored in SQL Express, with its text held in a WPF FlowDocument. Save writes the
 * whole document as RTF bytes into a Journal row. On the first save it inserts the row and keeps
 * the generated id in JournalID, so later saves update that same row. LoadJournals reverses this
 * for every row of a client, rebuilding each document from RTF and adding the entries to a
 * collection. TextChanged marks the entry as modified with new data, and a Save that completes
 * clears both flags again.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.SQLExpress.EF;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Newtonsoft.Json;

namespace Common.Data.SQLExpress
{
  public class SQLExpressJournal: ObservableData, IJournal
  {

    private readonly FlowDocument m_document = new FlowDocument();
    private DateTime m_createdDate = DateTime.Now;
    private SQLExpressClient m_client;
    private int? journalID;


    public int? JournalID { get =>journalID; set => SetProperty(value, ref journalID); }
    public Guid Guid => Guid.NewGuid();
    public DateTime CreateDate { get => m_createdDate; set => SetProperty(value, ref m_createdDate); }
    /// <summary>
    /// The setter casts to SQLExpressClient, so assigning any other IClient implementation throws
    /// InvalidCastException.
    /// </summary>
    public IClient Client { get => m_client; set => m_client = (SQLExpressClient)value; }
    public FlowDocument Document => m_document;
    [JsonIgnore]
    public Action TextChanged => () => IsModified = HasNewData = true;

    public ModuleId ModuleId { get; set; }

    public void Save()
    {
      using(var ctx = new SelviTixDBEntities())
      {
        var data = new EF.Journal();
        // A null JournalID means no row exists yet. The row is inserted, and SaveChanges fills
        // data.JournalId with the database-generated key, which is copied back for later updates.
        if(JournalID== null)
        {
          MapJournaltoEntity(data);         
          ctx.Journals.Add(data);
          ctx.SaveChanges();
          JournalID = data.JournalId;
        }
        else
        {
          // Looks up the existing row by id. First throws InvalidOperationException when no row
          // has that id, so a deleted row surfaces as an exception.
          data = ctx.Journals.Where(x => x.JournalId == JournalID).First();
          if(data != null)
          {
            try
            {
              MapJournaltoEntity(data);
              ctx.SaveChanges();
            }
            catch (Exception)
            {
              throw;
            }  
          }
        }
      }
      // Reached only if neither branch threw, so a failed save leaves the entry still flagged as
      // modified.
      HasNewData = IsModified = false;

    }

    private void MapJournaltoEntity(EF.Journal data)
    {
      data.ModuleId=ModuleId.ToString();
      // Client must be set and carry a ClientId, because .Value throws InvalidOperationException
      // when the id is null.
      data.PatientId=Client.ClientId.Value;
      // A JournalId of 0 means the entity has never been saved, which is true on the insert path.
      // It gets a creation date there; an existing row gets only its update date refreshed.
      if (data.JournalId == 0)
        data.CreatedDate = DateTime.Now;
      else
        data.UpdatedDate = DateTime.Now;
      // The range spans the entire document, so all content is serialised, not just a selection.
      var textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
      byte[] buffer;
      // Save the content of the FlowDocument to a MemoryStream
      using (MemoryStream stream = new MemoryStream())
      {
        textRange.Save(stream, DataFormats.Rtf);
        buffer = new byte[stream.Length];
        stream.Position = 0; // Important to reset your position before reading the Stream otherwise you buffer is empty (I spent quite some time to figure that one out
        stream.Read(buffer, 0, (int)stream.Length);
      }
      data.JournalData=buffer;
    }

    /// <summary>
    /// Rebuilds a journal entry for every Journal row whose PatientId equals the client's id,
    /// adding each one to journals in query order.
    /// </summary>
    public static void LoadJournals(IClient client, AsyncObservableCollection<IJournal> journals)
    {
      using (var ctx = new SelviTixDBEntities())
      {
        // The query is deferred and runs when the foreach below enumerates it, while the context
        // is still open.
        var journs = ctx.Journals.Where(x => x.PatientId == client.ClientId);
        if (journs == null) return;
        // The adds happen inside a SuppressCollectionNotifications scope that is disposed when the
        // loop finishes.
        using (new SuppressCollectionNotifications(journals))
        {
          foreach (var j in journs)
          {
            var journal = new SQLExpressJournal() { HasNewData = false };

            journal.JournalID = j.JournalId;
            journal.ModuleId= j.ModuleId.Parse<ModuleId>();
            journal.CreateDate= j.CreatedDate;
            // Entries created on any day other than today are flagged read-only. An entry created
            // earlier today stays editable.
            journal.IsReadOnly = journal.CreateDate.Date != DateTime.Today;

            // Both flags are reset after the property assignments above, so every loaded entry
            // starts out unmodified.
            journal.HasNewData = false;
            journal.IsModified = false;

            // Loads the stored RTF bytes into the full range of the new, empty document.
            var ms = new MemoryStream(j.JournalData);
            var t = new TextRange(journal.Document.ContentStart, journal.Document.ContentEnd);
            t.Load(ms, DataFormats.Rtf);

            journals.Add(journal);

          }
        }
      }
    }
  }
}
