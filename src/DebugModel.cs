/*
 * Serializable record pairing an id and display text with a DebugType.
 */
using System;

[Serializable]
public class DebugModel
{
	public int id;
	public string DisplayText;
	public DebugType Type;
}
