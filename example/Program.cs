// Does the service's part: loads the driver, then reads commands from standard input (see the README).
using System;
using System.Globalization;
using MELSALIO.DataAcquisition.DeviceDrivers.CL110TH110;
using MELSALIO.DataAcquisition.Udf.Plugins;

// The framework version check runs before any device is made, and InitializeBatch runs before any
// tag processor is asked for, in the same order the tests use.
var factory = new FactoryCL110TH110();
factory.CheckFrameworkVersion();
Device device = factory.GetNewDeviceObject(1);
device.InitializeBatch();
var meter = new Meter();

string line;
// ReadLine gives null at the end of input, so the loop ends when the input stream is closed.
while ((line = Console.ReadLine()) != null)
{
    // Splitting into at most two parts keeps everything after the first space together, so "read
    // Event Log" asks for the tag "Event Log", space included.
    string[] words = line.Trim().Split(' ', 2);
    string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
    // Repeated spaces leave empty entries here, and parsing an empty entry fails with a
    // FormatException.
    string[] arguments = argument.Split(' ');
    try
    {
        switch (words[0])
        {
            // A line is skipped when it is blank or when its first word is exactly #, so a comment
            // needs a space after the #.
            case "":
            case "#":
                break;
            case "set":
                // For example, "set 31145 0001,FFFE" stores 1 at 31145 and -2 at 31146, because
                // hex parsing into a short reads FFFE as two's complement.
                int address = int.Parse(arguments[0]);
                string[] values = arguments[1].Split(',');
                for (int i = 0; i < values.Length; i++)
                {
                    meter.Registers[address + i] = short.Parse(values[i], NumberStyles.HexNumber);
                }
                break;
            case "native":
                meter.NativeValues[arguments[0]] = bool.Parse(arguments[1]);
                break;
            case "cookie":
                meter.Cookies[int.Parse(arguments[0])] = int.Parse(arguments[1]);
                break;
            case "link":
                meter.Link = Enum.Parse<CompletionStatus>(argument);
                break;
            case "read":
            case "init":
            case "poll":
                TagProcessor processor = device.GetTagProcessor(argument);
                if (processor == null)
                {
                    Console.WriteLine(argument + ": not supported");
                    break;
                }
                // A poll asks for at most 10 entries.
                ResultFromPlugin result = words[0] == "read" ? processor.ReadValue(meter)
                    : words[0] == "init" ? processor.InitializeLogConfiguration(meter)
                    : processor.PollLog(meter, 10, true);
                // TrimEnd drops the space left before a null Value.
                Console.WriteLine($"{argument}: {result.Status} {result.Value}".TrimEnd());
                // Only a log poll result has records. Any other result, or null Records, leaves
                // nothing to print.
                foreach (LogRecordEvent record in (result as ResultFromPluginLogPoll)?.Records ?? Array.Empty<ResultFromPluginRecord>())
                {
                    Console.WriteLine($"  {record.Timestamp.Time:o} {record.Tag} {record.Description} {record.NewValue}");
                }
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
    {
        // Bad numbers, missing arguments and unknown enum names only print this message, and the
        // loop goes on. Any other exception ends the program.
        Console.WriteLine("bad input: " + line);
    }
}
