/*
 * Parses a ValidationLevels name from the first argument, then validates each later argument. An
 * argument ending in .csv (any case) goes to ValidateCSVFile, whose results arrive through the
 * completion event; any other argument is checked directly and printed with the level reached. The
 * SMTP transcript is printed once at the end, and any exception prints its message and exits with
 * 1.
 */
using System;
using ValmeRio.ASPNET.Components;

namespace Example
{
    /// <summary>
    /// Example host: validates at the level named by the first argument each further argument,
    /// a .csv file through ValidateCSVFile and anything else as one address.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                EmailAddressValidator oValidator = new EmailAddressValidator();
                // Enum.Parse matches the name case-sensitively; with no arguments at all args[0]
                // throws, and the catch turns that into exit code 1.
                oValidator.ValidationLevel = (ValidationLevels)Enum.Parse(typeof(ValidationLevels), args[0]);
                oValidator.EmailValidationCompleteEvent += delegate(object sender, ValidateEmailEventArgs e)
                {
                    Console.WriteLine(e.EmailAddress + ": " + e.IsValid);
                };

                for (int i = 1; i < args.Length; i++)
                {
                    if (args[i].EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        oValidator.ValidateCSVFile(args[i]);
                    }
                    else
                    {
                        bool bIsValid = oValidator.Validate(args[i]);
                        Console.WriteLine(args[i] + ": " + bIsValid + " (" + oValidator.ValidatedLevel + ")");
                    }
                }
                Console.WriteLine(oValidator.SmtpTranscript);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
