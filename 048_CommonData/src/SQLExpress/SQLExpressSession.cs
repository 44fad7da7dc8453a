/*
 * Session stored in SQL Express as a Session row plus one Test row for each data set that has
 * data. Save inserts a new row when SessionID is null and keeps the generated id. It then
 * serialises each data set to JSON with the enum, transducer-id and JPEG converters, compresses it
 * and stores it as a Test. When SessionID is set, it updates the row instead, overwriting the Test
 * whose Testname matches the data set's TestId or adding a new one. LoadSessions reads a patient's
 * sessions back, filtered by DatabaseManager.ModuleIds, and rebuilds the data sets through
 * DatasetFactory.
 */
using System;
using System.Data;
using System.Linq;
using Common.Data.Common;
using Common.Data.SQLExpress.EF;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Globalization;
using Common.Data.Helpers;
using System.Data.SqlClient;
using Common.Interfaces.JsonConverters;

namespace Common.Data.SQLExpress
{
  public class SQLExpressSession : BaseSession
  {
    private Guid m_guid;
    private DateTime m_creationDate;
    private int? m_sessionID;
    private readonly AsyncObservableCollection<ISession> m_sessions = new AsyncObservableCollection<ISession>();



    /// <summary>
    /// Gives each new session a fresh Guid and the current time. The parameterless constructor
    /// leaves them at Guid.Empty and DateTime.MinValue.
    /// </summary>
    public SQLExpressSession(ModuleId moduleId, Earside earside = Earside.Undefined, IClient client = null)
      : base(moduleId, earside, client)
    {
      m_guid = Guid.NewGuid();
      m_creationDate = DateTime.Now;
    }
    public SQLExpressSession() { }

    public int? SessionID { get => m_sessionID; set => SetProperty(value, ref m_sessionID); }
    /// <summary>
    /// True once an insert has stored the generated id, or once LoadSessions has set it from the
    /// row.
    /// </summary>
    public override bool IsInDatabase => SessionID.HasValue;
    public override Guid Guid { get => m_guid; protected set => m_guid = value; }
    public override DateTime CreationDate { get => m_creationDate; protected set => m_creationDate = value; }

    /// <summary>
    /// Clears SessionID on this same instance and returns it. The next Save therefore takes the
    /// insert path and writes a new row.
    /// </summary>
    public override object Clone()
    {
      SessionID = null;
      return this;
    }    

    public override void Save(bool asNew = false)
    {
      // Dropping the id forces the insert branch, so the current data sets are written under a new
      // session row.
      if (asNew)
        SessionID = null;

      using (var ctx = new SelviTixDBEntities())
      {
        var session = new EF.Session();
        // Set before writing; Load returns false unless this flag has been set.
        m_isLoaded = true;

        if(!SessionID.HasValue)
        {
          session.patient_id = ((SQLExpressClient)Client).ClientId;
          session.module_id = ModuleId.GetGuidFromEnum();

          // 14-digit local timestamp, the same format LoadSessions parses back with TryParseExact.
          session.createdate = DateTime.Now.ToString("yyyyMMddHHmmss");
          ctx.Sessions.Add(session);
          // This SaveChanges must run before the loop, because the Test rows need the
          // database-assigned session.id.
          ctx.SaveChanges();
          SessionID = session.id;

          if (SessionID.HasValue)
          {
            foreach (IDataSet dataSet in DataSets.Where(n => n.HasData))
            {
              byte[] data;
              // If serialisation fails, the exception stops the loop. The session row and any Test
              // rows saved before it stay committed.
              if (!JsonTools.Save(dataSet, out data, converters: new JsonConverter[] { new StringEnumConverter(), new TransducerIdConverter(), new JpegConverter() }))
              {
                throw new Exception("Cannnot store object");
              }
              data = SuiteProps.CompressData(data);


              // Re-reads the tracked session row so the Test can be attached through its Tests
              // collection.
              var datasetDB = ctx.Sessions.Where(x => x.id == SessionID).First();

              var test = new EF.Test();
              test.SessionId = SessionID.Value;
              test.TestData = data;
              test.Testname = dataSet.TestId.ToString();
              // Every Test of a session gets the same ear side. LoadSessions reads it back from
              // the first Test only.
              test.EarSideId =(int) Earside;

              datasetDB.Tests.Add(test);
              // Committed once per data set, so each Test is stored before the next is serialised.
              ctx.SaveChanges();

              dataSet.IsModified = false;
              dataSet.HasNewData = false;
            }
          }
        }
        else
        {
          // Update path: First throws InvalidOperationException if the row with this id no longer
          // exists.
          var updatingSession = ctx.Sessions.Where(x => x.id == SessionID).First();

          if (updatingSession != null)
          {
            try
            {
              updatingSession.updatedate= DateTime.Now.ToString("yyyyMMddHHmmss");

              foreach (IDataSet dataSet in DataSets.Where(n => n.HasData))
              {
                // Tests are matched by name, Testname == TestId.ToString(), giving one Test per
                // TestId in a session. If names repeat, FirstOrDefault takes the first match.
                var existingTest=updatingSession.Tests.Where(x => x.Testname == dataSet.TestId.ToString()).FirstOrDefault();
                byte[] data;
                if (!JsonTools.Save(dataSet, out data, converters: new JsonConverter[] { new StringEnumConverter(), new TransducerIdConverter(), new JpegConverter() }))
                {
                  throw new Exception("Cannnot store object");
                }
                data = SuiteProps.CompressData(data);

                // An existing Test is changed in place. Those edits are written by the single
                // SaveChanges after the loop.
                if(existingTest != null)
                {
                  existingTest.TestData = data;
                  existingTest.EarSideId = (int)Earside; 

                }
                else
                {
                  var test = new EF.Test();
                  test.SessionId = SessionID.Value;
                  test.TestData = data;
                  test.Testname = dataSet.TestId.ToString();
                  test.EarSideId = (int)Earside;

                  // A new Test is committed as soon as it is added.
                  updatingSession.Tests.Add(test);
                  ctx.SaveChanges();
                }

                dataSet.IsModified = false;
                dataSet.HasNewData = false;
              }
              ctx.SaveChanges();
            }
            catch (Exception)
            {
              throw;
            }
            

          }

        }


        // Reached only when neither branch threw, so a failed save leaves IsModified set.
        IsModified = false;
      }
    }

    /// <summary>
    /// Returns false while m_isLoaded is unset. Otherwise it empties DataSets and returns true.
    /// </summary>
    protected override bool Load()
    {
      if (!m_isLoaded) return false;
      DataSets.Clear();
      m_isLoaded = true;

      return true;
    }

    /// <summary>
    /// Reads every session of patientID, skips modules outside DatabaseManager.ModuleIds, and
    /// rebuilds each one with its data sets into sessions.
    /// </summary>
    internal static void LoadSessions(SQLExpressClient client, int patientID, AsyncObservableCollection<ISession> sessions)
    {
      using (var ctx = new SelviTixDBEntities())
      {
        // ToList runs the query now. ses.Tests is still read inside this using block, so the
        // context is alive if EF loads it lazily.
        var sqlses = ctx.Sessions.Where(x => x.patient_id == patientID).ToList();

        if (sqlses == null) return;
        foreach (var ses in sqlses)
        {


          DateTime creationDate;
          // module_id.Value throws InvalidOperationException for a row with no module id.
          var moduleId = ModuleIdExtensions.GetEnumFromGUID(ses.module_id.Value);
          // When ModuleIds is null every module loads; otherwise only the listed modules load.
          if (DatabaseManager.ModuleIds != null && !DatabaseManager.ModuleIds.Contains(moduleId))
            continue;


         

         
          // The ear side comes from the first Test's EarSideId. A session with no tests, or a null
          // EarSideId, falls back to Earside.Undefined.
          var session = new SQLExpressSession(moduleId,(Earside?)ses.Tests.FirstOrDefault()?.EarSideId ?? Earside.Undefined, client)
          {
            SessionID =ses.id,
          };


          // If createdate does not match yyyyMMddHHmmss, creationDate stays DateTime.MinValue, and
          // that value is what gets assigned.
          var parsed = DateTime.TryParseExact(ses.createdate, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out creationDate);
          session.CreationDate= creationDate;

          // One row per Test holds its id, compressed data, its name, and a dataversion fixed at
          // 1. Each row is handed to DatasetFactory.
          var dt = new DataTable();
          dt.Columns.Add("id");
          dt.Columns.Add("data", typeof (byte[]));
          dt.Columns.Add("dataversion");
          dt.Columns.Add("TestId");
          

          foreach(var test in ses.Tests)
          {
            try
            {
              var dr = dt.NewRow();
              dr["id"] = test.id;
              dr["data"] = test.TestData;
              dr["dataversion"] = 1; 
              dr["TestId"] = test.Testname;
              dt.Rows.Add(dr);
            }
            catch (Exception e)
            {
              throw e;
            }
          }

          foreach (DataRow dr in dt.Rows)
          {
            // Enum.Parse throws ArgumentException when Testname is not a TestId member, which
            // aborts the rest of the load.
            var dataset = DatasetFactory.CreateNewDataSet(session, (TestId)Enum.Parse(typeof(TestId), dr["TestId"].ToString()), dr);
            // Subscribes the session to the data set's PropertyChanged events.
            dataset.PropertyChanged += session.OnDataSetPropertyChanged;
            session.DataSets.Add(dataset);
          }

          // HasData and HasNewData are raised once after the bulk add. IsModified is cleared
          // afterwards so a freshly loaded session counts as unmodified.
          session.OnPropertyChanged("HasData");
          session.OnPropertyChanged("HasNewData");
          session.IsModified = false;

          // Each session is inserted at index 0, so the final list is in reverse query order.
          sessions.Insert(0, session);
        }

      }
    }


  }
}
