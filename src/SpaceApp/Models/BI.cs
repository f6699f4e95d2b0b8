/*
 * Plain data classes with public get/set properties and no behaviour of their own; a DbixElement
 * holds a list of BI entries, while Document stands alone.
 */
using System.Collections.Generic;

namespace SpaceApp.Models
{
	public class BI
	{

	    public int Number { get; set; }
	    public string Image { get; set; }
	    public string PDF { get; set; }
	    public string Market { get; set; }


	}

	public class DbixElement
	{
	    public string sku { get; set; }
	    public string contentLanguage { get; set; }
	    public string thumbnailUrl { get; set; }
	    public string name { get; set; }
	    public bool DIBX { get; set; }
	    /// <summary>
	    /// Left unset here, so it stays null until a caller assigns it.
	    /// </summary>
	    public List<BI> BIs { get; set; }
	}

	public class Document
	{
		public string invariantId { get; set; }
	    public string name { get; set; }
	    public string thumbnail_url { get; set; }
	    public string contentLanguage { get; set; }
	    public string id { get; set; }
	}

}
