using System;
using System.Data;

namespace Common.Data.SQLite
{
   public static class DataRowExtensions
   {
      /// <summary>
      /// The value of the column as <typeparamref name="T"/>; default for a missing or null value.
      /// </summary>
      public static T ConvertTo<T>( this DataRow row, String column )
      {
         Object value = row?.Table.Columns.Contains( column ) == true ? row[column] : null;
         if( value == null || value == DBNull.Value )
         {
            return default;
         }
         Type type = Nullable.GetUnderlyingType( typeof( T ) ) ?? typeof( T );
         return (T)( type.IsEnum ? Enum.Parse( type, value.ToString() ) : Convert.ChangeType( value, type, System.Globalization.CultureInfo.InvariantCulture ) );
      }
   }
}
