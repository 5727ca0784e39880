/*
 * Serializable list wrapper and record for announcement-style entries. Start, end and update times
 * are kept as strings, and template and delete flags as ints.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TronResponse
{
	public List<TronModel> list;
}

[Serializable]
public class TronModel
{
	public string start_datetime;
	public int template_flg;
	public string status;
	public string priority;
	public string note;
	public string platform;
	public string vin;
	public string category;
	public int delete_flg;
	public int id;
	public string custom_field;
	public string end_datetime;
	public string title;
	public string body;
	public string update_date;
}
