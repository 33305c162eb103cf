// Replacement for the program's back-end web service (mydbinit.UrlwebApi), which is another program
// that no registry serves. This file: the pushes. The real service forwards them to the web shop
// (products, stock, prices, images, sizes and colours); no shop is rebuilt here. Each push is
// received and kept in memory, and the answer says exactly that: IsSuccess false, with the message
// that nothing was sent on (the callers show it, and do not take the push for done). The verification
// calls answer from what was kept: the sizes or colours sent earlier (Envoyerattrebutestoweb, type 1
// Tailles, 2 Couleurs: produitstoupdateView) that the list asked about does not hold.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UrlwebApi
{
    public sealed class Pushes
    {
        public const string Kept = "Reçu et conservé par le remplaçant du service web : rien n'a été transmis à une boutique en ligne.";

        /// <summary>What was pushed: the route, when, and the body as sent (null without one).</summary>
        public ConcurrentQueue<(string route, DateTime received, JToken body)> Received { get; } = new();

        public MainResponseModel Keep(string route, JToken body)
        {
            Received.Enqueue((route, DateTime.Now, body));
            return new MainResponseModel { ErrorMessage = Kept };
        }

        /// <summary>
        /// verificationtaille / couleur: the values of the list sent that
        /// no attribute kept of that kind holds (compared as the caller writes colours: lower case,
        /// "&amp;" as a space).
        /// </summary>
        public MainResponseModel Verify(string kind, JToken body)
        {
            var type = kind == "taille" ? 1 : 2;
            var known = new HashSet<string>();
            foreach (var (route, _, sent) in Received)
            {
                if (!route.Equals("Envoyerattrebutestoweb", StringComparison.OrdinalIgnoreCase) || sent is not JObject info) continue;
                if ((int?)info.GetValue("type", StringComparison.OrdinalIgnoreCase) != type) continue;
                var sent2 = info.GetValue("produittoupdate", StringComparison.OrdinalIgnoreCase);
                var values = sent2 is JContainer c ? c.DescendantsAndSelf() : new[] { sent2 };
                foreach (var value in values.OfType<JValue>().Where(v => v.Type == JTokenType.String))
                    known.Add(Norm((string)value));
            }
            var asked = body is JArray list ? list.Select(v => v.Type == JTokenType.Null ? null : v.ToString()) : Enumerable.Empty<string>();
            var missing = asked.Where(v => !string.IsNullOrWhiteSpace(v) && !known.Contains(Norm(v))).Distinct().ToList();
            Received.Enqueue(("verification" + kind, DateTime.Now, body));
            return new MainResponseModel { IsSuccess = true, Content = missing };
        }

        static string Norm(string s) => s.ToLowerInvariant().Replace(" & ", " ").Replace("&", " ").Trim();
    }
}
