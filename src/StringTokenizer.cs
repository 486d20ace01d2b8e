/*
 * Splits a string on any of the given delimiter characters, drops empty pieces, and hands tokens
 * out in order through a cursor. The one-argument form splits on spaces. countTokens returns the
 * total, not the number remaining.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Linq;

public class StringTokenizer {
	private string[] parts;
	private int i;

	public StringTokenizer(string str, string delimiters) {
		char[] delimit = Encoding.UTF8.GetChars(Encoding.UTF8.GetBytes(delimiters));
		string[] res = str.Split(delimit);

		ArrayList al = new ArrayList();
		for(int i1 = 0; i1 < res.Length; i1++) {
			if(res[i1] != "") {
				al.Add(res[i1]);
			}
		}

		parts = (string[]) al.ToArray(typeof(string));
	}

	public StringTokenizer(string str) : this(str, " ") {
	}


	public bool hasMoreTokens() {
		return i < parts.Length;
	}

	public string nextToken() {
		return parts[i++];
	}

	public int countTokens() {
		return parts.Length;
	}
}
