using System;

namespace Common.Interfaces.Data
{
    /// <summary>
    /// An object in the <see cref="IDatabase"/>.
    /// </summary>
    public interface IDatabaseObject
    {
            /// <summary>
            /// The key used to identify this instance in the database.
            /// </summary>
            object DatabaseKey { get; }

            /// <summary>
            /// A value indicating whether this instance has a corresponding entry in an <see cref="IDatabase"/>.
            /// </summary>
            bool IsInDatabase { get; }

            /// <summary>
            /// The last time the record was updated in the database.
            /// </summary>
            DateTime DatabaseDate { get; }

            /// <summary>
            /// Creates a link to the database entry kept in <paramref name="dbObject"/>.
            /// If a database entry exists for this instance, update the database entry.
            /// </summary>
            /// <param name="dbObject">The object in the database this instance should refer to.</param>
            /// <seealso cref="IsInDatabase"/>
            /// <seealso cref="DatabaseKey"/>
            void Link(IDatabaseObject dbObject);

            /// <summary>
            /// Removes the link to the database entry, this instance will no longer be in the database.
            /// Does not remove the associated database entry.
            /// </summary>
            /// <seealso cref="IsInDatabase"/>
            /// <seealso cref="DatabaseKey"/>
            void Unlink();
    }
}
