// Stands in for the MultiPlug host program: starts the Hermes extension (with a JSON settings file when given one)
// and reads typed commands from standard input, one a line:
//   EVENT-ID key=value&key=value    a payload on that event id, or EVENT-ID EventProviderDisconnected
//   GET PATH                        a view's route, e.g. GET settings/upstream or GET apps/hermes-status/board/delete?id=...
//   POST PATH key=value&key=value   the same with form fields
//   save                            prints the settings as JSON that loads back
//   quit
using System;
using System.Linq;
using MultiPlug.Base.Http;
using Newtonsoft.Json;

namespace MultiPlug.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var theHost = new Host();
            theHost.Start(args.Length > 0 ? args[0] : null);

            string aLine;
            while ((aLine = Console.ReadLine()) != null && aLine.Trim() != "quit")
            {
                string[] theWords = aLine.Trim().Split(new[] { ' ' }, 2);
                string theRest = theWords.Length > 1 ? theWords[1].Trim() : string.Empty;
                try
                {
                    if (theWords[0] == "save")
                    {
                        Console.WriteLine(theHost.Save());
                    }
                    else if (theWords[0] == "GET")
                    {
                        Print(theHost.Get(theRest));
                    }
                    else if (theWords[0] == "POST")
                    {
                        string[] thePathForm = theRest.Split(new[] { ' ' }, 2);
                        Print(theHost.Post(thePathForm[0], thePathForm.Length > 1 ? thePathForm[1] : string.Empty));
                    }
                    else if (theWords[0] != string.Empty)
                    {
                        theHost.Fire(theWords[0], theRest);
                    }
                }
                catch (Exception theException)
                {
                    Console.WriteLine("error: " + (theException.InnerException ?? theException).Message);
                }
            }

            theHost.Extension.Stop();
        }

        private static void Print(Response theResponse)
        {
            Console.WriteLine("status: " + (int)theResponse.StatusCode + " " + theResponse.StatusCode);
            Console.WriteLine("location: " + theResponse.Location);
            Console.WriteLine("template: " + theResponse.Template);
            Console.WriteLine("model: " + JsonConvert.SerializeObject(theResponse.Model, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            Console.WriteLine("subscriptions: " + string.Join(", ", (theResponse.Subscriptions ?? new MultiPlug.Base.Exchange.Subscription[0]).Select(s => s.Id)));
            Console.WriteLine("events: " + string.Join(", ", (theResponse.Events ?? new MultiPlug.Base.Exchange.EventExternal[0]).Select(e => e.Id)));
            Console.WriteLine("media type: " + theResponse.MediaType + ", bytes: " + (theResponse.RawBytes != null ? theResponse.RawBytes.Length : 0));
        }
    }
}
