/*
 * Produces the mapping file from registry settings. It starts from the existing file when Update
 * is set, or from an empty mapping otherwise. It then merges in the registry values and writes the
 * result to the same FileName. Values are trimmed and appended only if not already present, so
 * repeated update runs do not duplicate entries.
 */
using System;
using System.Collections.Generic;

namespace Daltedor.Perf.Export
{
    class Exporter
    {
        public Exporter()
        {
        }
        /// <summary>
        /// Only checks that a file name was given; Main tests this before calling run.
        /// </summary>
        public bool OK { get => !string.IsNullOrEmpty(FileName); }
        public string FileName { get; set; }
        public bool Update { get; set; }
        public void run()
        {
            EmailHeaderMapping ehm;
            if(Update)
            {
                Console.WriteLine("Reading existing configuration from file...");
                ehm = EmailHeaderMapping.read(FileName);
            } else
            {
                ehm = new EmailHeaderMapping();
            }
            Console.WriteLine("Reading configuration from registry...");
            PrefReg reg = new PrefReg();
            foreach (KeyValuePair<string, string> item in reg.Fields)
            {
                // Registry fields that match no list property get null here and are skipped.
                List<string> list = ehm.getForField(item.Key);
                if(list != null)
                {

                    foreach (string val in item.Value.Split(';'))
                    {
                        if (!list.Contains(val.Trim()))
                        {
                            list.Add(val.Trim());
                        }
                    }
                }
            }
            // Content types are separated by '|' while header fields use ';', matching how PrefReg
            // joins each of them.
            if (!string.IsNullOrEmpty(reg.ContentTypes))
            {
                if (ehm.ContentTypes == null)
                {
                    ehm.ContentTypes = new List<string>();
                }

                foreach (string val in reg.ContentTypes.Split('|'))
                {
                    if (!ehm.ContentTypes.Contains(val.Trim()))
                    {
                        ehm.ContentTypes.Add(val.Trim());
                    }
                }
            }
            Console.WriteLine("Writing configuration file " + FileName);
            ehm.write(FileName);
            Console.WriteLine("Done.");
        }

    }
}
