/*
 * Serializable shapes matching an Amazon S3 object listing: a list of contents, each with key,
 * size, ETag, storage class, last-modified text and owner.
 */
using System;

[Serializable]
public class S3Object
{
	public S3Content[] Contents { get; set; }
}

[Serializable]
public class S3Content
{
	public string LastModified { get; set; }
	public string ETag { get; set; }
	public string StorageClass { get; set; }
	public string Key { get; set; }
	public S3Owner Owner { get; set; }
	public long Size { get; set; }
}

[Serializable]
public class S3Owner
{
	public string DisplayName { get; set; }
	public string ID { get; set; }
}
