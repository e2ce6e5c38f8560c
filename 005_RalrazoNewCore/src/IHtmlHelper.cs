/*
 * Parses an HTML string into a list of NewsActivity items.
 */
using System.Collections.Generic;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    public interface IHtmlHelper
    {
        List<NewsActivity> GetNewsItems(string html);
    }
}
