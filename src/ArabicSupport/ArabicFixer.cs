using System;
using UnityEngine;

namespace ArabicSupport
{
	public class ArabicFixer
	{
		public static string Fix(string str)
		{
			// default values
			bool showTashkeel = false;
			bool useHinduNumbers = true;

			return Fix(str, showTashkeel, useHinduNumbers);
		}
		
		/// <summary>
		/// With rtl false, only runs of uncased words are shaped; cased words stay in place between
		/// them.
		/// </summary>
		public static string Fix(string str, bool rtl)
		{
			// if we are using RTL values then we just call the Fix(string) function
			if (rtl)
			{
				return ArabicFixer.Fix(str);
			}

			// fix the text that is not arabic
			string[] arTxt = str.Split(' '); 
			string temp = string.Empty;
			string allText = string.Empty;
			foreach (string sttr in arTxt)
			{
				// Only the middle character is tested, e.g. hello checks index 2; the pending run
				// is shaped before the word is appended.
				if (sttr.Length > 0 && char.IsLower(sttr.ToLower()[sttr.Length / 2]))
				{
					allText = allText + ArabicFixer.Fix(temp) + sttr + " "; 
					temp = string.Empty; 
				}
				else
				{
					temp = temp + sttr + " ";
				}
			}

			if (temp != string.Empty)
			{
				allText += ArabicFixer.Fix(temp);
			}
			
			return allText;
		}

		// this is where it all happens
		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			// Options travel through static fields, so they must be set before any FixLine call
			// and stay in effect for later ones.
			ArabicFixerTool.showTashkeel = showTashkeel;
			ArabicFixerTool.useHinduNumbers = useHinduNumbers;

			// check the end of line
			
			// some times the text have \n instead of Environment.NewLine
			if (str.Contains("\n"))
			{
				str = str.Replace("\n", Environment.NewLine);
			}
			
			if (str.Contains(Environment.NewLine))
			{
				// split each line to fix \n 
				string[] sLines = str.Split(new string[]{Environment.NewLine}, System.StringSplitOptions.None);
				
				// if there is no text
				if (sLines.Length == 0)
				{
					return ArabicFixerTool.FixLine(str);
				}
				else if (sLines.Length == 1)
				{
					return ArabicFixerTool.FixLine(str);
				}
				else
				{
					// Each line is shaped on its own and rejoined with NewLine; empty lines are
					// kept.
					string allTxt = ArabicFixerTool.FixLine(sLines[0]);
					
					for (int i = 1; i < sLines.Length; i++)
					{
						allTxt += Environment.NewLine + ArabicFixerTool.FixLine(sLines[i]);
					}
					return allTxt;
				}
			}
			else
			{
				return ArabicFixerTool.FixLine(str);
			}
		}
	}
}
