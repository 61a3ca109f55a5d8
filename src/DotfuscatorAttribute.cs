/*
 * An assembly-level attribute that stores a string and an integer from its constructor and exposes
 * them read-only as A and C.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class DotfuscatorAttribute : Attribute
{
	public DotfuscatorAttribute(string a, int c)
	{
		this.text = a;
		this.number = c;
	}

	public string A
	{
		get
		{
			return this.text;
		}
	}

	public int C
	{
		get
		{
			return this.number;
		}
	}

	private string text;

	private int number;
}
