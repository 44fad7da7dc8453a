/*
 * Converts BoardStatus objects to and from JSON with one DataContractJsonSerializer that the
 * static constructor builds and both methods share. Writing and reading start at the stream's
 * current position, so after writing, rewind the stream before reading the same data back.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;


namespace WelvoVex
{
    public static class BoardStatusSerializer
    {
        private static DataContractJsonSerializer m_serializer;
        private static readonly List<Type> m_knownTypes;

        static BoardStatusSerializer()
        {
            // Registering these types lets the serializer accept instances of them where a
            // member's declared type doesn't name them.
            m_knownTypes = new List<Type>()
            {
                typeof (INPUT),
                typeof (OUTPUT),
                typeof (TRANSDUCERS),
                typeof (SIDE),
                typeof (PULSED_MODE),
                typeof (PLAYER_STATUS),
                typeof (MONITOR_TYPE),
            };
            m_serializer = new DataContractJsonSerializer(typeof(BoardStatus), m_knownTypes);

        }

        public static void SerializeBoardStatus(MemoryStream ms, BoardStatus status)
        {
            m_serializer.WriteObject(ms, status);
        }

        public static BoardStatus DeSerializeBoardStatus(MemoryStream ms)
        {
            return (BoardStatus)m_serializer.ReadObject(ms);
        }
    }
}
