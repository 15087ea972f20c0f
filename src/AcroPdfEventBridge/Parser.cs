/*
 * Fills an object's properties from one raw command line. Parse splits the line into tokens with
 * Split, steps over the first token and any token without a leading dash, and matches each switch
 * name to a CommandLineSwitchAttribute with FindProperty. It then sets the value by reflection.
 */
namespace CLPrintMini
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using System.Text;

  /// <summary>
  /// Sets the tagged properties of target from a command line: a bool switch becomes true, any
  /// other takes the next token converted to the property's type. Unknown switches are skipped.
  /// </summary>
  class Parser
  {
    private string commandLine;
    private object target;

    public Parser(string commandLine, object target)
    {
      this.commandLine = commandLine;
      this.target = target;
    }

    public void Parse()
    {
      List<string> tokens = Split(commandLine);

      // The first token is the program's own path.
      for (int i = 1; i < tokens.Count; i++)
      {
        if (tokens[i].StartsWith("-") == false)
          continue;

        // Only one leading dash is stripped, so "--copies" searches for a tag named "-copies".
        PropertyInfo property = FindProperty(tokens[i].Substring(1));
        if (property == null)
          continue;

        // A switch that needs a value and comes last on the line is left unchanged. ++i uses up
        // the value token. ChangeType throws on text the type cannot hold, for example "many" for
        // an int, and the exception leaves Parse.
        if (property.PropertyType == typeof(bool))
          property.SetValue(target, true, null);
        else if (i + 1 < tokens.Count)
          property.SetValue(target, Convert.ChangeType(tokens[++i], property.PropertyType), null);
      }
    }

    private PropertyInfo FindProperty(string name)
    {
      foreach (PropertyInfo property in target.GetType().GetProperties())
      {
        foreach (CommandLineSwitchAttribute attribute in property.GetCustomAttributes(typeof(CommandLineSwitchAttribute), false))
        {
          // Tag names match without regard to case, so "-PRINTER" finds the tag "printer". When
          // two tags share a name, the first property listed wins.
          if (string.Equals(attribute.Name, name, StringComparison.OrdinalIgnoreCase))
            return property;
        }
      }
      return null;
    }

    private static List<string> Split(string line)
    {
      List<string> tokens = new List<string>();
      StringBuilder token = new StringBuilder();
      bool quoted = false;
      bool started = false;

      foreach (char c in line)
      {
        // A quote flips quoting and is dropped from the token, but it still marks the token as
        // started, so a bare "" gives an empty token.
        if (c == '"')
        {
          quoted = !quoted;
          started = true;
        }
        else if (char.IsWhiteSpace(c) && quoted == false)
        {
          // Whitespace outside quotes ends a token only once one has started, so a run of spaces
          // yields no empty tokens.
          if (started)
            tokens.Add(token.ToString());
          token.Clear();
          started = false;
        }
        else
        {
          token.Append(c);
          started = true;
        }
      }
      // The last token has no whitespace after it, so it is added here.
      if (started)
        tokens.Add(token.ToString());
      return tokens;
    }
  }
}
