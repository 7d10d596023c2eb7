/*
 * Measures one character of a sprite-based font: letterSize finds the entry for the character code
 * in letters, then returns the sprite's bounds size from spriteCollection for a glyph, or a fixed
 * width with zero height for a space.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class GSLabelFont : MonoBehaviour
{
	public enum LetterType
	{
		Letter = 1,
		Space = 2
	}
	
	[Serializable]
	public class Letter
	{		
		[SerializeField]
		public int	iLetter;
			
		[SerializeField]
		public LetterType type;

		[SerializeField]
		public int spriteId;
		
		[SerializeField]
		public float spaceSize;
		
		public Letter(LetterType _type)
		{
			type = _type;
		}
	}
	
	//@fields
	[SerializeField]
	public List<Letter> letters;

	[SerializeField]
	public tk2dSpriteCollectionData spriteCollection;

	public Vector2 letterSize (char cLetter, bool untrimmed)
	{
		Letter letter = null;
		
		// First match wins, so a later duplicate entry for the same code is never reached.
		foreach (Letter l in letters)
		{
			if (l.iLetter == cLetter)
			{
				letter = l;
				break;
			}
		}
		
		if (letter == null)
		{
			return Vector2.zero;
		}
		
		switch (letter.type)
		{
		case LetterType.Letter:
			tk2dSpriteDefinition sprd = spriteCollection.spriteDefinitions[letter.spriteId];
			// Width and height are the box extents, e.g. min x -0.1 and max x 0.3 give a width of
			// 0.4.
			Bounds b = untrimmed ? sprd.GetUntrimmedBounds () : sprd.GetBounds ();
			return new Vector2 (b.max.x - b.min.x, b.max.y - b.min.y);
			
		case LetterType.Space:
			return new Vector2 (letter.spaceSize, 0.0f);
		}

		return Vector2.zero;
	}
}
