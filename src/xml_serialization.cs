/*
 * Converts a value of type T to an XML string and back with XmlSerializer, building a new
 * serializer on each call. Any failure is written to trace output and then rethrown, so callers
 * still receive the original exception.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Xml.Serialization;

    public class xml_serialization<T> {
        public String Write(T Item) {
            try {
                XmlSerializer xml = new XmlSerializer(typeof(T));
                using (var writer = new StringWriter()) {
                    xml.Serialize(writer, Item);
                    return writer.ToString();
                }
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.Message);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        public T Read(String xml) {
            try {
                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                using (TextReader reader = new StringReader(xml)) {
                    // Null or malformed input fails here or in StringReader and is rethrown after
                    // tracing.
                    return (T)deserializer.Deserialize(reader);
                }
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.Message);
                throw;
            }
        }
    }
}
