/*
 * Gives the nested article item template a field that refers back to the search result page
 * containing it.
 */
using Flurl;
using Flurl.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Net.Http;

using Net = System.Net;
using PT = System.Threading.Tasks;
using Col = System.Collections.Generic;
using System.Net.Http.Headers;

using Solritra.Common;

namespace Solritra
{
	public partial class WikiSearchResultPage : BasePage
	{
		private sealed partial class ArticleItemTemplate
		{
#pragma warning disable 169
			/// <summary>
			/// Links a template instance to its enclosing page; like any reference field, it is
			/// null until assigned.
			/// </summary>
			internal WikiSearchResultPage root;
#pragma warning restore 169
		}
	}
}
