/*
 * Turns objects of type T, or lists of them, into XmlSerializer byte arrays or UTF-8 strings and
 * back. Each string method converts between text and bytes with UTF-8 and hands the work to its
 * byte-array counterpart, so the string and byte forms carry the same XML. Single-object methods
 * let serializer errors reach the caller. The list readers catch them, print the message and
 * return null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace LibObjects
{
    /// <summary>
    /// Stateless generic helper. T must be a type XmlSerializer can handle, or building the
    /// serializer throws.
    /// </summary>
    public class LibSerialize<T>
    {
        /// <summary>
        /// A new XmlSerializer is built for typeof(T) on every call, and the whole stream comes
        /// back as one byte array.
        /// </summary>
        public static byte[] ToArray(T Source)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            xmlSerializer.Serialize(ms, Source);
            return ms.ToArray();
        }

        public static string ToXML(T Source)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            MemoryStream ms = new System.IO.MemoryStream();
            xmlSerializer.Serialize(ms, Source);
            // The bytes are decoded as UTF-8, so the text from ToXML is what FromXML turns back
            // into the same bytes before deserializing.
            return System.Text.Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromArray(byte[] Source)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream(Source);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            return (T)Convert.ChangeType(xmlSerializer.Deserialize(ms), typeof(T));
        }

        public static T FromXML(string Source)
        {
            Byte[] Arreglo = Encoding.UTF8.GetBytes(Source);
            return FromArray(Arreglo);
        }

        public static List<T> ArrayToList(byte[] Source)
        {
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream(Source);
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<T>));
                // The as cast gives null instead of throwing when the payload is not a List<T>.
                // Malformed XML throws, and the catch below turns that into null as well.
                return xmlSerializer.Deserialize(ms) as List<T>;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public static List<T> XMLToList(string Source)
        {
            try
            {
                // ArrayToList already absorbs its own errors, so this catch only sees failures
                // before that call, such as a null Source in GetBytes.
                Byte[] Arreglo = Encoding.UTF8.GetBytes(Source);
                return ArrayToList(Arreglo);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error en " + e.Message + ": " + Source);
                return null;
            }
        }

        public static byte[] ListToArray(List<T> ListO)
        {
            // The serializer uses the runtime type of ListO, so a null list throws
            // NullReferenceException here.
            XmlSerializer xmlSerializer = new XmlSerializer(ListO.GetType());
            MemoryStream ms = new MemoryStream();
            xmlSerializer.Serialize(ms, ListO);
            return ms.ToArray();
        }

        public static string ListToXML(List<T> ListO)
        {
            return System.Text.Encoding.UTF8.GetString(ListToArray(ListO));
        }
    }
}
