/*
 * Stores, reads and removes PostgreSQL large objects by OID through the Npgsql large-object
 * manager, passing a stream to a caller-supplied callback. The connection of a PgDbContext is
 * opened on construction. When the instance created its own context, each operation begins a
 * transaction: the finally block commits it, or the catch disposes it uncommitted on error. With a
 * supplied context, no transaction is begun here. Dispose releases the context only when it was
 * created here.
 */
using System;
using System.Data.Common;
using System.IO;
using Npgsql;

namespace Common.Data.PostgreSQL.Internal
{
    internal class PgLargeData : NpgsqlLargeObjectManager, IDisposable
    {
        private PgDbContext m_context;
        private readonly bool m_ownContext;

        public PgLargeData()
            : this(new PgDbContext())
        {
            // Set after the chained constructor has already opened the connection.
            m_ownContext = true;
        }

        public PgLargeData(PgDbContext context)
            : base(context.Connection!)
        {
            m_context = context;

            m_context.Connection.Open();
        }

        public uint? Save(Func<Stream, bool> streamWriter)
        {
            DbTransaction? transaction = null;

            try
            {
                if (m_ownContext)
                {
                    transaction = m_context.Connection!.BeginTransaction();
                }

                var oid = Create();
                using var stream = OpenReadWrite(oid);

                // A false return still leaves the created object in place, and the finally block
                // commits it.
                if (!streamWriter(stream))
                {
                    return null;
                }

                return oid;
            }
            catch
            {
                // Disposing without Commit and nulling the variable keeps the finally block from
                // committing after a failure.
                transaction?.Dispose();
                transaction = null;

                throw;
            }
            finally
            {
                transaction?.Commit();
                transaction?.Dispose();
            }
        }

        public bool Load(uint oid, Func<Stream, bool> streamReader)
        {
            DbTransaction? transaction = null;
            try
            {
                if (m_ownContext)
                {
                    transaction = m_context.Connection!.BeginTransaction();
                }

                using var stream = OpenRead(oid);

                // False is returned both when no stream comes back and when the reader reports
                // failure.
                if (stream is not null)
                {
                    return streamReader(stream);
                }
            }
            catch
            {
                transaction?.Dispose();
                transaction = null;

                throw;
            }
            finally
            {
                transaction?.Commit();
                transaction?.Dispose();
            }

            return false;
        }

        public bool Delete(uint oid)
        {
            DbTransaction? transaction = null;

            try
            {
                if (m_ownContext)
                {
                    transaction = m_context.Connection!.BeginTransaction();
                }

                Unlink(oid);

                return true;
            }
            catch (Exception)
            {
                // Unlike Save and Load, Delete swallows exceptions and reports them as a false
                // return.
                transaction?.Dispose();
                transaction = null;
            }
            finally
            {
                transaction?.Commit();
                transaction?.Dispose();
            }

            return false;
        }

        public void Dispose()
        {
            if (m_context != null)
            {
                if (m_ownContext)
                {
                    m_context?.Dispose();
                    m_context = null!;
                }
            }
        }
    }
}
