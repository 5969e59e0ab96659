using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using OnlineBooking.SDK;
using Xunit;

namespace tests
{
    // The booking SDK against the stand-in booking server at the configured root.
    public class BookingTests
    {
        static readonly string server = Suite.NewFolder();
        static readonly string posted = Path.Combine(server, "posted");

        static BookingTests()
        {
            StandInServer.Server.Start(server, new Uri(ConfigurationManager.AppSettings["BookingServerUrl"]).Port);
        }

        /// <summary>
        /// A form post leaves one .txt file, so counts before and after a call differ by one per
        /// booking posted.
        /// </summary>
        static int Posts() => Directory.Exists(posted) ? Directory.GetFiles(posted).Length : 0;

        // Calls the SDK as its example host does, with the named fields and the others empty;
        // gives the titles of the boxes it showed and the message of what it threw.
        static Tuple<List<string>, string> Call(string method, params string[] fields)
        {
            MethodInfo sdk = typeof(IBookingsManager).GetMethod(method);
            // Each parameter takes the text after "name=" in the first matching field, or "".
            // Every argument is a string, so this fits only SDK methods whose parameters all take
            // strings.
            object[] values = sdk.GetParameters().Select(p => (object)(fields.FirstOrDefault(f => f.StartsWith(p.Name + "="))?.Substring(p.Name.Length + 1) ?? "")).ToArray();
            string thrown = null;
            var boxes = Suite.ClosingWindows(() =>
            {
                // Invoke wraps what the SDK throws in TargetInvocationException; the inner message
                // is the one the SDK gave.
                try { sdk.Invoke(new BookingsManager(), values); }
                catch (TargetInvocationException e) { thrown = e.InnerException.Message; }
            });
            return Tuple.Create(boxes, thrown);
        }

        [Fact]
        public void BookingIsPostedWithTheSdkFieldNames()
        {
            Call("CreateBooking", "PatientFirstName=Jane", "PatientLastName=Doe", "NOKPhone=0851234567", "GPPhone=014567890");
            // File names start with a yyyyMMddHHmmssfff timestamp, so the last in name order is
            // the newest post.
            string fields = File.ReadAllText(Directory.GetFiles(posted, "*.txt").OrderBy(f => f).Last());
            Assert.Contains("SdkVersion=3", fields);
            Assert.Contains("PatientFirstName=Jane", fields);
            // The SDK's NOKPhone and GPPhone go out under the names NOKHomePhone and GPHomePhone.
            Assert.Contains("NOKHomePhone=0851234567", fields);
            Assert.Contains("GPHomePhone=014567890", fields);
        }

        [Theory]
        [InlineData("CreateBooking", "PatientLastName=Doe")]
        [InlineData("CreateBooking", "PatientFirstName=Jane")]
        [InlineData("CreateBooking", "PatientFirstName=Jane", "PatientLastName=Doe", "PatientGender=X")]
        [InlineData("CreateBooking", "PatientFirstName=Jane", "PatientLastName=Doe", "LatexAllergy=maybe")]
        [InlineData("ViewBookings", "PatientFirstName=Jane", "PatientLastName=Doe", "PatientBirthDate=5/3/1980")]
        public void BlockingValidationErrorPostsNothing(string method, params string[] fields)
        {
            int before = Posts();
            var result = Call(method, fields);
            // A blocking error shows one "Error" box, throws nothing and posts nothing.
            Assert.Equal(new[] { "Error" }, result.Item1);
            Assert.Null(result.Item2);
            Assert.Equal(before, Posts());
        }

        [Fact]
        public void OverLongFieldOnlyWarns()
        {
            int before = Posts();
            var result = Call("CreateBooking", "PatientFirstName=Jane", "PatientLastName=Doe", "PatientTitle=Professor", "PatientGender= f ");
            // A warning comes first, and the booking is still posted.
            Assert.Equal("Warning", result.Item1.First());
            Assert.Equal(before + 1, Posts());
        }

        [Fact]
        public void ViewPostsAValidBirthDateAndRefusesAnAnswerThatIsNotAWebAddress()
        {
            int before = Posts();
            // Regional settings with other dates (here another calendar; under .NET another date
            // separator too) leave the rule as it is.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ar-SA");
            var result = Call("ViewBookings", "PatientExternalId=javascript:alert(1)//", "PatientFirstName=Jane", "PatientLastName=Doe", "PatientBirthDate=05/03/1980");
            CultureInfo.DefaultThreadCurrentCulture = null;
            Assert.Equal(before + 1, Posts());
            Assert.Equal("The booking server returned an unsupported address.", result.Item2);
            Assert.Equal(new[] { "Unknown Error" }, result.Item1);
        }
    }
}
