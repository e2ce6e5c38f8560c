/*
 * Scrapes news activity entries from HTML with HtmlAgilityPack. Every li inside a ul whose class
 * contains "read" becomes a NewsActivity, built from its description, username and timestamp
 * spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Ralrazo.NewCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Ralrazo.Helpers
{
    public class HtmlHelper : IHtmlHelper
    {
        public List<NewsActivity> GetNewsItems(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            var items = new List<NewsActivity>();
            foreach (var ul in doc.DocumentNode.Descendants("ul"))
            {
                // The class test is a substring match, so any class value containing "read"
                // counts.
                if (ul.Attributes["class"] != null && ul.Attributes["class"].Value.Contains("read"))
                {
                    foreach (var li in ul.Descendants("li"))
                    {
                        var news = new NewsActivity();

                        foreach (var node in li.Descendants("span"))
                        {
                            if (node.Attributes["class"] != null && node.Attributes["class"].Value.Equals("description"))
                            {
                                var text = node.InnerText.Trim();
                                // Removes the first word of the description, so "alice liked your
                                // photo" becomes "liked your photo".
                                news.Activity = text.Substring(text.IndexOf(" ", StringComparison.Ordinal)).Trim();

                            }

                            if (node.Attributes["class"] != null && node.Attributes["class"].Value.Equals("username"))
                            {
                                // Takes the text of the span's first child node, not the whole
                                // span.
                                news.Username = node.ChildNodes[0].InnerText.Trim();
                            }

                            if (node.Attributes["class"] != null && node.Attributes["class"].Value.Equals("timestamp"))
                            {
                                // Keeps the data-timestamp attribute as an unparsed string.
                                news.TimeStamp = node.Attributes["data-timestamp"].Value;
                            }
                        }

                        // Entries missing a username or timestamp are dropped. A missing
                        // description only leaves Activity null.
                        if (news.Username == null || news.TimeStamp == null)
                            continue;

                        items.Add(news);
                    }
                }
            }

            return items;
        }
    }
}
