/*
 * Exposes the UI's named colors as static properties. Each property calls FColorNames.Get with a
 * name matching the property name on every read, so nothing is cached here and the result is
 * whatever the named-color lookup holds at that moment. Basic colors come first, then SpindleText,
 * then UI colors for titles, body text, emphasis, errors, stat comparisons, damage and healing,
 * disabled items, and self, ally and enemy markers.
 */
using UnityEngine;

namespace FUI
{
	//--------------------
	// Public
	//--------------------

	public static class Colors
	{
	    public static Color Black       { get { return FColorNames.Get("Black");        } }
	    public static Color White       { get { return FColorNames.Get("White");        } }
	    public static Color Red         { get { return FColorNames.Get("Red");          } }
	    public static Color Green       { get { return FColorNames.Get("Green");        } }
	    public static Color Blue        { get { return FColorNames.Get("Blue");         } }                 
	    
	    public static Color SpindleText { get { return FColorNames.Get("SpindleText");  } }                  
                                                                                                                       
	    public static Color UITitle         { get { return FColorNames.Get("UITitle");          } }   
	    /// <summary>
	    /// Buttons reads this once into a static readonly field, so a later change to the UIBody
	    /// entry is not seen by Buttons.ButtonForegroundColor.
	    /// </summary>
	    public static Color UIBody          { get { return FColorNames.Get("UIBody");           } }   
	    public static Color UIEmphasis      { get { return FColorNames.Get("UIEmphasis");       } }   
	    public static Color UIEmphasisDark  { get { return FColorNames.Get("UIEmphasisDark");   } }   
	    public static Color UIError         { get { return FColorNames.Get("UIError");          } }   
	    public static Color UIBetterStat    { get { return FColorNames.Get("UIBetterStat");     } }   
	    public static Color UIWorseStat     { get { return FColorNames.Get("UIWorseStat");      } }   
		public static Color UIDamage        { get { return FColorNames.Get("UIDamage");         } }
		public static Color UIHeal          { get { return FColorNames.Get("UIHeal");           } }
	    public static Color UIDisabled      { get { return FColorNames.Get("UIDisabled");       } }  
	    public static Color UISelf          { get { return FColorNames.Get("UISelf");           } }  
	    public static Color UIAlly          { get { return FColorNames.Get("UIAlly");           } }  
	    public static Color UIEnemy         { get { return FColorNames.Get("UIEnemy");          } }  
	}
}
