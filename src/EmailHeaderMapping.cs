/*
 * Models a JSON configuration that maps each email header to a list of names, and loads, saves and
 * looks up those lists. read expects a top-level object holding the mapping under an
 * EmailHeaderMapping property, and write emits the same wrapper with null lists left out.
 * getForField resolves a header name, ignoring case, to one of the list properties by property
 * name or RegName attribute, and creates an empty list on first access so callers can add to it in
 * place.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Daltedor.Perf.Export
{
    /// <summary>
    /// Gives a property a second name that getForField also accepts, for header names such as
    /// Message-ID that cannot be C# identifiers because of the hyphen.
    /// </summary>
    class RegNameAttribute : Attribute
    {
        public RegNameAttribute()
        {
        }
        public RegNameAttribute(string name)
        {
            Name = name;
        }
        public string Name { get; set; }
    }

    /// <summary>
    /// JSON root wrapper; its property name becomes the single top-level key of the file.
    /// </summary>
    class EmailHeadeMappingContainer
    {
        public EmailHeaderMapping EmailHeaderMapping { get; set; } 
    }
    class EmailHeaderMapping
    {
        public List<string> Attachments { get; set; }
        public List<string> From { get; set; }
        public List<string> Received { get; set; }
        public List<string> Date { get; set; }
        public List<string> Subject { get; set; }
        public List<string> To { get; set; }
        public List<string> Cc { get; set; }
        public List<string> Categories { get; set; }
        [RegName("Message-ID")]
        public List<string> MessageID { get; set; }
        [RegName("Conversation-Index")]
        public List<string> ConversationIndex { get; set; }
        [RegName("Conversation-Topic")]
        public List<string> ConversationTopic { get; set; }
        public List<string> ContentTypes { get;set; }

        /// <summary>
        /// Each stage wraps its failure in an Exception whose message names the file, keeping the
        /// original as the inner exception.
        /// </summary>
        public static EmailHeaderMapping read(string filename)
        {
            string json = null;
            EmailHeaderMapping ehm = null;
            try
            {
                json = File.ReadAllText(filename);
            } catch (Exception ex)
            {
                throw new Exception("Failed to read file: " + filename, ex);
            }
            try
            {
                // A JSON object whose root lacks the EmailHeaderMapping key yields null here
                // rather than an exception.
                ehm = JsonConvert.DeserializeObject<EmailHeadeMappingContainer>(json).EmailHeaderMapping;
            } catch(Exception ex)
            {
                throw new Exception("Could not parse content of " + filename, ex);
            }
            return ehm;
        }
        public void write(string filename)
        {
            string json = string.Empty;
            try
            {
                json = JsonConvert.SerializeObject(new EmailHeadeMappingContainer { EmailHeaderMapping = this }, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            } catch(Exception ex)
            {
                throw new Exception("Failed to convert to a JSON string", ex);
            }
            try
            {
                File.WriteAllText(filename, json);
            } catch(Exception ex)
            {
                throw new Exception("Failed writing to " + filename, ex);
            }
        }
        private bool isNameOrAltName(PropertyInfo prop, string fieldName)
        {
            foreach(RegNameAttribute attr in prop.GetCustomAttributes(typeof(RegNameAttribute), true))
            {
                if(attr != null && string.Compare(attr.Name, fieldName, true) == 0)
                {
                    return true;
                }
            }
            return string.Compare(prop.Name, fieldName, true) == 0;
        }
        /// <summary>
        /// Example: "message-id" matches MessageID through its RegName, and "messageid" matches it
        /// through the property name. Returns null when no List&lt;string&gt; property matches.
        /// </summary>
        public List<string> getForField(string fieldName)
        {
            foreach(PropertyInfo prop in this.GetType().GetProperties())
            {
                if(isNameOrAltName(prop, fieldName) && prop.PropertyType == typeof(List<string>))
                {
                    object value = prop.GetValue(this, null);
                    // The new list is stored back on the object, so items the caller adds end up
                    // in what write serializes.
                    if(value == null)
                    {
                        value = new List<string>();
                        prop.SetValue(this, value, null);
                    }
                    if(value is List<string>)
                    {
                        return value as List<string>;
                    }
                }
            }
            return null;
        }
    }
}
