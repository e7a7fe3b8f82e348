/*
 * Replaces named placeholders in a string with values found by one key, by public property name on
 * an object, or by dictionary key. All three overloads share one regex and one rule: a name that
 * resolves loses one brace on each side, and a name that does not resolve is written back
 * unchanged with all its braces.
 */
using System;
using System.Linq;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class NamedFormatter
{
  /// <summary>
  /// Group 1 is the run of opening braces. Group 2 is the name, up to the first closing brace.
  /// Group 3 is the run of closing braces.
  /// </summary>
  private static readonly Regex k_regexPattern = new Regex(@"(\{+)([^\}]+)(\}+)");

  public static string Inject(this string in_string, string in_key, object in_value)
  {
    return k_regexPattern.Replace(in_string, (match) =>
    {
      string start = match.Groups[1].Value;
      string end = match.Groups[3].Value;
      string replace = match.Groups[2].Value;

      string result = replace;

      if (replace == in_key)
      {
        result = Convert.ToString(in_value);

        // Only one brace is removed from each side, so with key "n" and value 5, "{n}" becomes "5"
        // and "{{n}}" becomes "{5}".
        if (start.Length > 0) { start = start.Remove(0, 1); }
        if (end.Length > 0) { end = end.Remove(0, 1); }
      }

      return start + result + end;
    });
  }
  public static string Inject(this string in_string, object in_template)
  {
    var type = in_template.GetType();
    return k_regexPattern.Replace(in_string, (match) =>
    {
      string start = match.Groups[1].Value;
      string end = match.Groups[3].Value;
      string replace = match.Groups[2].Value;

      string result = replace;

      // Type.GetProperty finds only public properties, and it matches names case-sensitively;
      // fields are never matched.
      var prop = type.GetProperty(replace);

      
      if (prop != null)
      {
        result = Convert.ToString(prop.GetValue(in_template, null));

        if (start.Length > 0) { start = start.Remove(0, 1); }
        if (end.Length > 0) { end = end.Remove(0, 1); }
      }

      return start + result + end;
    });
  }
  public static string Inject(this string in_string, IDictionary in_dictionary)
  {
    return k_regexPattern.Replace(in_string, (match) =>
    {
      string start = match.Groups[1].Value;
      string end = match.Groups[3].Value;
      string replace = match.Groups[2].Value;

      string result = replace;

      if ( in_dictionary.Contains(replace) )
      {
        result = Convert.ToString(in_dictionary[replace]);

        if (start.Length > 0) { start = start.Remove(0, 1); }
        if (end.Length > 0) { end = end.Remove(0, 1); }
      }

      return start + result + end;
    });
  }
}
