/*
 * Wraps DataContractJsonSerializer to turn messages into JSON strings and back, running a
 * validation hook.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Peldador.Gen2.Protocol
{
    // This is the basic serializer used by all protocol components
    // They only need to instantiate the correct derived type with the type of the class the serializer should handle
    internal class RootSerializer<T> : IProtocolSerializer<T>
    {
        private DataContractJsonSerializer m_serializer;

        internal RootSerializer(Type type)
        {
            DataContractJsonSerializerSettings serializerSettings = new DataContractJsonSerializerSettings();
            // Suppresses the __type hint, so the JSON holds only data members and reading depends
            // on the type passed to the constructor.
            serializerSettings.EmitTypeInformation = EmitTypeInformation.Never;

            m_serializer = new DataContractJsonSerializer(type, serializerSettings);
        }

        public string Write(T cmd)
        {
            ValidateParameters(cmd);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                m_serializer.WriteObject(memoryStream, cmd);

                using (StreamReader sr = new StreamReader(memoryStream))
                {
                    // WriteObject leaves the stream at its end; rewinding before ReadToEnd makes
                    // the returned string hold the JSON instead of being empty.
                    memoryStream.Position = 0;
                    return sr.ReadToEnd();
                }
            }
        }

        public T Read(string payload)
        {
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(payload)))
            {
                // The cast throws InvalidCastException if the constructor type is neither T nor
                // derived from it.
                T instance = (T)m_serializer.ReadObject(stream);
                ValidateParameters(instance);

                return instance;
            }
        }

        /// <summary>
        /// Empty by default; it runs before writing and after reading, so an override can throw to
        /// reject an object.
        /// </summary>
        protected virtual void ValidateParameters(T obj) {}
    }
}
