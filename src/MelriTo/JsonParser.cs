/*
 * Stores a flat JSON-like object as string pairs: the string constructor parses text with regexes
 * and splits, ToString writes the pairs back, and toResponse copies res and data into a Response.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace MelriTo
{
    public class JsonParser : Dictionary<string, string>
    {

        public JsonParser(Dictionary<string, string> d)
            : base(d)
        {

        }

        public override string ToString()
        {
            return "{" + string.Join(",", this.Select(i => "\"" + i.Key + "\":\"" + i.Value + "\"")) + "}";
        }

        public JsonParser(string a)
        {

            // Greedy .+ keeps everything between the first opening brace and the last closing
            // brace.
            var objectReg = new Regex(@"(?<=\{).+(?=\})");
            var cleanerReg = new Regex(@"^\s*[\""\']?|[\""\']\s*$");

            //pull out container braces
            a = objectReg.Match(a).Value;
            //split by commas, between key/value pairs
            string[] pairs = a.Split(',');



            foreach (string pair in pairs)
            {
                //split by key/value pair
                //clean off quotes and whitespace
                string[] parts = pair.Trim().Split(new[] { ':' }, 2).Select(i => cleanerReg.Replace(i, "")).ToArray();

                if (parts.Length < 2)
                    continue;

                // Add throws on a repeated key.
                Add(parts[0], parts[1]);

            }

        }

        public Response toResponse()
        {
            var e = new Response();
            // A missing res or data key makes the indexer throw, so null is returned.
            try
            {
                e.res = this["res"];
                e.data = this["data"];
                return e;
            }
            catch (Exception)
            {

                return null;
            }
        }

    }
}
