/*
 * Looks up a stored value by shifting characters: the key is the input with each character raised
 * by one, and the found value is lowered by one before it is returned.
 */
using System.Collections.Generic;

public class MYOBSystem
{
    private static bool m_initialized = false;

    private static Dictionary<string, string> m_interesting = new Dictionary<string, string>();

    public static void Initialize()
    {

        // The flag makes repeated calls add the entry once; a second Dictionary.Add with the same
        // key would throw.
        if( !m_initialized )
        {
            m_interesting.Add("QjhVompdlNpwjf/nq5", "bc65rhr9119");
            m_initialized = true;
        }
    }

    public static string Twiddle( string in_string )
    {
        char[] characters = in_string.ToCharArray();

        for( int i = 0; i < characters.Length; ++i )
        {
            ++characters[i];
        }

        return new string(characters);
    }

    public static string Twoddle( string in_string )
    {
        char[] characters = in_string.ToCharArray();

        for( int i = 0; i < characters.Length; ++i )
        {
            --characters[i];
        }

        return new string(characters);
    }

    public static string HaveYouHeardAboutThis( string in_thing )
    {
        Initialize();
        // An unknown key yields the empty default, which Twoddle returns unchanged.
        string value =  DictionaryUtils.GetValueOrDefault(m_interesting, Twiddle(in_thing), string.Empty);
        return Twoddle(value);
    }
}
