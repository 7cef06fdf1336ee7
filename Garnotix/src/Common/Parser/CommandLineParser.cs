using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;

namespace Garnotix.Common.Parser
{
	//! Class for parsing the command line arguments.
	//! Arguments have typically the for /args:value. Supported delimiters
	//! are /, - or --. The value and delimiter are seperated by : or =.
    //! Usage Example:
    //! Examples: -a:100 -> column "a", int
    //! -b=100 -> column "b", int
    //! -c:adds -> column "c", string
    //! -d="some text" -> column "d", string
    //! -e:foo/bar -> column "e", string
    //! -f -> column "f", bool == true
    //! /g -> column "g", bool == true
    //! /h:fdas=adf -> column "h", string == "fdas=adf"
    //! /i:=53 -> column "i", string == "=53"
    //! 
	public sealed class CommandLineParser
	{
		private readonly Regex nameValueRegex = new Regex("^([/-]|--){1}(?<name>\\w+)([:=])?(?<value>.+)?$", RegexOptions.Compiled);

		private readonly List<String> m_fileNames = new List<String>();
		private readonly Dictionary<String, Object> m_processedArguments = new Dictionary<String, Object>();

		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static CommandLineParser()
		{
			m_instance = new CommandLineParser();
		}

		private Boolean m_commandLineProcessed = false;

		private static readonly CommandLineParser m_instance;

		private CommandLineParser()
		{
		}

        //! Singleton instance.
		public static CommandLineParser Instance
		{
			get{ return(m_instance);}
		}

        //! List of all filenames given as arguments.
		public ReadOnlyCollection<String> FileNames
		{
			get{ CheckProcessed(); return(new ReadOnlyCollection<String>(m_fileNames));}
		}

        //! Dictionary with all other arguments with are not filenames.
		public Dictionary<String, Object> Arguments
		{
			get{ CheckProcessed(); return(m_processedArguments);}
		}

       //! Parses the command line. Argument: args The commandline in string array format,
       //! usually obtained from the two-argument form of Main(String[] args). args[0]
       //! is treated as application name if it is the same as the executable.
		public void Parse(String[] args)
		{
			m_processedArguments.Clear();
			m_fileNames.Clear();

			// eleminated application path and name if arg[0] is the application path
			if(args.Length > 0 && args[0] == Environment.GetCommandLineArgs()[0])
			{
				List<String> copyList = new List<String>(args);
				copyList.RemoveAt(0);
				args = copyList.ToArray();
			}
			Char[] trimChars = new Char[]{'"', '\''};

			foreach (String arg in args)
			{
				Match m = nameValueRegex.Match(arg);
				if (m.Success)
				{
					String name = m.Groups["name"].Value;
					String value = m.Groups["value"].Value.Trim(trimChars);

					// A name given twice keeps its last value.
					if (value.Length > 0)
						m_processedArguments[name] = value;
					else
						m_processedArguments[name] = true;
				}
				else if (File.Exists(arg))
					m_fileNames.Add(Path.GetFullPath(arg));
			}

			m_commandLineProcessed = true;
		}

       //! Args: target: The object to assign the properties. Any arguments which
       //! correspond with the names of properties are set as the property value. For
       //! example, an argument/value pair of "-setting:test" would corrospond with
       //! property named "setting" or "SETTING", and it would coorespond to a property
       //! but not to a field.
		  public void AssignPropertiesWithArguments(object target)
		{
			CheckProcessed();

			foreach (KeyValuePair<String, Object> entry in m_processedArguments)
				SetPropertyOnTarget(entry.Key, entry.Value, target);
		}

        //! Parses the command line and assigns the values to the properties of
        //! target.
        //! \param args arguments on the commandLine
        //! \param target target object
        public void AssignPropertiesWithArguments(String[] args, object target)
        {
            Parse(args);
            AssignPropertiesWithArguments(target);
        }

		private void CheckProcessed()
		{
			if (m_commandLineProcessed == false)
				Parse(Environment.GetCommandLineArgs());
		}

		private static void SetPropertyOnTarget(String propertyName, Object value, Object target)
		{
			Type type = target.GetType();

			// only find public instance properties -> if no property is found return.
			const BindingFlags bindingFlags =
				BindingFlags.IgnoreCase | BindingFlags.GetProperty |
				BindingFlags.Public | BindingFlags.Instance;

			PropertyInfo prop = type.GetProperty(propertyName, bindingFlags);
			if (prop == null)
				return;

			// If types are the same, copy the value to the target property.
			Object currentValue = prop.GetValue(target, null);
			Type propType = (currentValue != null) ? currentValue.GetType() : prop.PropertyType;
			if (value.GetType().Equals(propType))
			{
				prop.SetValue(target, value, null);
				return;
			}

			// If value can only convert to target type it use the converter
			TypeConverter converter = TypeDescriptor.GetConverter(value);
			if (converter.CanConvertTo(propType))
			{
				prop.SetValue(target, converter.ConvertTo(value, propType), null);
				return;
			}

			// Else the converter of the property type converts the value, e.g. a text to an enum
			// or a nullable
			converter = TypeDescriptor.GetConverter(propType);
			if (converter.CanConvertFrom(value.GetType()))
			{
				prop.SetValue(target, converter.ConvertFrom(null, CultureInfo.InvariantCulture, value), null);
				return;
			}

			// as a last resort change type
			Object newValue = Convert.ChangeType(value, propType, CultureInfo.InvariantCulture);
			if (newValue != null)
				prop.SetValue(target, newValue, null);
		}
	}
}
