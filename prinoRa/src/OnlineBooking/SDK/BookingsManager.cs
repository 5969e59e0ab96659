/*
 * Sends patient, next-of-kin, GP, admission and insurance details from a Windows Forms host to a
 * remote booking server, then opens the page the server answers with. CreateBooking and
 * ViewBookings follow the same path. A private validator shows length warnings and may reject the
 * input with an error message. The values are then posted as a form keyed by SDKFields names plus
 * sdkVersion, and the response body is taken as an address that BuildBookingPageUrl resolves
 * against serverUrl and checks before the shell opens it. Both methods share the static serverUrl
 * and change process-wide ServicePointManager settings, and failures reach the caller as a message
 * box followed by a plain Exception.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.Globalization;
namespace OnlineBooking.SDK
{
    /// <summary>
    /// Implements IBookingsManager with two public entry points; the only per-instance state is the
    /// two endpoint addresses built from serverUrl, so instances hold no data between calls and
    /// each call creates and disposes its own WebClient.
    /// </summary>
    public class BookingsManager : IBookingsManager
    {

        /// <summary>
        /// Sent unchanged as the SdkVersion form field with every request from both public methods.
        /// </summary>
        private static string sdkVersion = "3";
        /// <summary>
        /// All request addresses and the base for resolving the returned page address derive from
        /// this root, read from the host program's appSettings (BookingServerUrl); changing it
        /// moves both.
        /// </summary>
        private static string serverUrl = ConfigurationManager.AppSettings["BookingServerUrl"] ?? "https://booking.example";
        private string createBookingUrl = serverUrl + "/SDKManager/CreateBookingPrepopulate";
        /// <summary>
        /// Posted to by ViewBookings; it is built from the same root as createBookingUrl, so both
        /// endpoints always point at the same server.
        /// </summary>
        private string viewBookingsUrl = serverUrl + "/SDKManager/ViewPatientBookings";
        /// <summary>
        /// Constructing a manager changes a process-wide setting, so it affects every later
        /// outbound HTTPS connection in the host program, not just the ones this class makes.
        /// </summary>
        public BookingsManager()
        {
            // The flags are combined with bitwise OR, which lets TLS 1.0, 1.1 and 1.2 all be
            // negotiated; any protocol not listed here is not offered.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Prepopulates ADT message in booking wizard
        /// </summary>
        public void CreateBooking(String PatientExternalId, String PatientTitle, String PatientFirstName, String PatientLastName,
            String PatientMiddleName, String PatientBirthDate, String PatientGender, String PatientAddressLine1, String PatientAddressLine2,
            String PatientCity, String PatientCountry, String PatientCounty, String PatientEireCode, String PatientHomePhone, String PatientMobilePhone,
            String NOKFirstName, String NOKLastName, String NOKRelationToPatient, String NOKPhone, String GPFirstName, String GPLastName, String GPAddressLine1,
            String GPAddressLine2, String GPCity, String GPCounty, String GPPhone, String RegistrationType, String AdmissionDate, String AdmissionTime, String ProcedureDate, 
            String AdmissionWorkup, String AdditionalInformation, String ExpectedLengthOfStay, String LatexAllergy, String OnPrescriptionMedication,
            String IsolationPatient, String IsolationReason, String ProcedureCode, String ProcedureDescription, String Speciality, String InsuranceProvider, 
            String InsurancePlan, String InsuranceNumber)
        {

            // Everything from validation through opening the page runs inside this try, so network
            // errors, address errors from BuildBookingPageUrl and failures to launch the page all
            // end in the catch block below.
            try
            {
                string errorMessage;
                // Returns false with errorMessage set for a blocking problem, and may already have
                // shown one or more warning dialogs before returning either value; trimming and
                // upper-casing done inside the validator stay local to it, so the request below
                // carries the caller's original strings.
                if (ValidateCreateBookingValues(out errorMessage, PatientExternalId, PatientTitle, PatientFirstName, PatientLastName,
            PatientMiddleName, PatientBirthDate, PatientGender, PatientAddressLine1, PatientAddressLine2,
            PatientCity, PatientCountry, PatientCounty, PatientEireCode, PatientHomePhone, PatientMobilePhone,
            NOKFirstName, NOKLastName, NOKRelationToPatient, NOKPhone, GPFirstName, GPLastName, GPAddressLine1,
            GPAddressLine2, GPCity, GPCounty, GPPhone, RegistrationType, AdmissionDate, AdmissionTime, ProcedureDate,
            AdmissionWorkup, AdditionalInformation, ExpectedLengthOfStay, LatexAllergy, OnPrescriptionMedication,
            IsolationPatient, IsolationReason, ProcedureCode, ProcedureDescription, Speciality, InsuranceProvider,
            InsurancePlan, InsuranceNumber))
                {

                    string response = "";
                    // DefaultConnectionLimit is process-wide and applies to connection points
                    // created after this assignment, so it also raises the limit for other HTTP
                    // clients in the host program.
                    ServicePointManager.DefaultConnectionLimit = 1600;
                    // Setting the protocols again right before the request means this call uses
                    // them even if other code in the process changed the shared value after the
                    // constructor ran.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    // The using block disposes the client as soon as the response has been read,
                    // before the browser is started, so nothing from the request outlives this
                    // block except the response text.
                    using (WebClient http = new WebClient())
                    {
                        // Form fields are keyed by the SDKFields strings; every parameter of
                        // CreateBooking is copied here, so a new parameter needs both a key in
                        // SDKFields and an assignment in this list or the server never receives
                        // it.
                        NameValueCollection param = new NameValueCollection();
                        // The version field goes first so the server can tell which field set this
                        // client sends.
                        param[SDKFields.SdkVersion] = sdkVersion;
                        param[SDKFields.PatientExternalId] = PatientExternalId;
                        param[SDKFields.PatientTitle] = PatientTitle;
                        param[SDKFields.PatientFirstName] = PatientFirstName;
                        param[SDKFields.PatientLastName] = PatientLastName;
                        param[SDKFields.PatientMiddleName] = PatientMiddleName;
                        param[SDKFields.PatientBirthDate] = PatientBirthDate;
                        param[SDKFields.PatientGender] = PatientGender;
                        param[SDKFields.PatientAddressLine1] = PatientAddressLine1;
                        param[SDKFields.PatientAddressLine2] = PatientAddressLine2;
                        param[SDKFields.PatientCity] = PatientCity;
                        param[SDKFields.PatientCountry] = PatientCountry;
                        param[SDKFields.PatientCounty] = PatientCounty;
                        param[SDKFields.PatientEireCode] = PatientEireCode;
                        param[SDKFields.PatientHomePhone] = PatientHomePhone;
                        param[SDKFields.PatientMobilePhone] = PatientMobilePhone;
                        param[SDKFields.NOKFirstName] = NOKFirstName;
                        param[SDKFields.NOKLastName] = NOKLastName;
                        // SDKFields.NOKPhone holds the key NOKHomePhone, so this value reaches the
                        // server under that name rather than NOKPhone.
                        param[SDKFields.NOKPhone] = NOKPhone;
                        param[SDKFields.NOKRelationToPatient] = NOKRelationToPatient;
                        param[SDKFields.GPFirstName] = GPFirstName;
                        param[SDKFields.GPLastName] = GPLastName;
                        param[SDKFields.GPAddressLine1] = GPAddressLine1;
                        param[SDKFields.GPAddressLine2] = GPAddressLine2;
                        param[SDKFields.GPCity] = GPCity;
                        param[SDKFields.GPCounty] = GPCounty;
                        // Like NOKPhone, the key used here is GPHomePhone, not GPPhone.
                        param[SDKFields.GPPhone] = GPPhone;
                        param[SDKFields.InsuranceProvider] = InsuranceProvider;
                        param[SDKFields.InsurancePlan] = InsurancePlan;
                        param[SDKFields.InsuranceNumber] = InsuranceNumber;
                        param[SDKFields.RegistrationType] = RegistrationType;
                        param[SDKFields.AdmissionDate] = AdmissionDate;
                        param[SDKFields.AdmissionTime] = AdmissionTime;
                        param[SDKFields.ProcedureDate] = ProcedureDate;
                        param[SDKFields.ExpectedLengthOfStay] = ExpectedLengthOfStay;
                        param[SDKFields.AdmissionWorkup] = AdmissionWorkup;
                        param[SDKFields.AdditionalInformation] = AdditionalInformation;
                        param[SDKFields.LatexAllergy] = LatexAllergy;
                        param[SDKFields.OnPrescriptionMedication] = OnPrescriptionMedication;
                        param[SDKFields.IsolationPatient] = IsolationPatient;
                        param[SDKFields.IsolationReason] = IsolationReason;
                        param[SDKFields.ProcedureCode] = ProcedureCode;
                        param[SDKFields.ProcedureDescription] = ProcedureDescription;
                        param[SDKFields.Speciality] = Speciality;

                        // UploadValues sends the collection as a URL-encoded POST and blocks until
                        // the whole response body arrives; a non-success HTTP status surfaces as a
                        // WebException caught below.
                        Byte[] responseBytes = http.UploadValues(createBookingUrl, param);
                        // Encoding.Default is the system's default code page on the .NET
                        // Framework, so the body is expected to be plain text holding only an
                        // address.
                        response = Encoding.Default.GetString(responseBytes);
                    }
                    // The server's answer is never opened directly: BuildBookingPageUrl first
                    // resolves it against serverUrl and rejects anything that is not http or
                    // https, and the result is then handed to the shell, which opens it with the
                    // default handler.
                    System.Diagnostics.Process.Start(BuildBookingPageUrl(response));
                }
                else
                {
                    // A validation failure only shows this dialog and returns normally, so the
                    // caller of CreateBooking cannot tell from the call itself that no booking
                    // page was opened.
                    MessageBox.Show(errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception exep)
            {
                // The message text is built from the outer and, if present, the first inner
                // exception; deeper inner exceptions are not included.
                string errMessage = exep.Message;
                if (exep.InnerException != null)
                {
                    // For example a WebException "Unable to connect to the remote server" with an
                    // inner socket error becomes that text, then ". ", then the socket error text.
                    errMessage += ". " + exep.InnerException.Message;
                }
                // The dialog is modal, so the exception below is thrown only after the user
                // dismisses it.
                MessageBox.Show(errMessage, "Unknown Error");
                // The new Exception carries only the combined text, without the original exception
                // as its inner exception, so callers see the failure but not its original type.
                throw new Exception(errMessage);
            }
        }
        /// <summary>
        /// Checks the CreateBooking inputs in a fixed order and returns at the first blocking
        /// error. Blocking errors are an empty or null first or last name, a gender other than M, F
        /// or U, or a latex allergy value other than Y or N. Every length rule only shows a warning
        /// and lets the call go on. Because the checks run in order, a user may dismiss several
        /// warnings before an error stops the call, and checks after that error never run.
        /// </summary>
        private bool ValidateCreateBookingValues(out string errorMessage,
            String PatientExternalId, String PatientTitle, String PatientFirstName, String PatientLastName,
            String PatientMiddleName, String PatientBirthDate, String PatientGender, String PatientAddressLine1, String PatientAddressLine2,
            String PatientCity, String PatientCountry, String PatientCounty, String PatientEireCode, String PatientHomePhone, String PatientMobilePhone,
            String NOKFirstName, String NOKLastName, String NOKRelationToPatient, String NOKPhone, String GPFirstName, String GPLastName, String GPAddressLine1,
            String GPAddressLine2, String GPCity, String GPCounty, String GPPhone, String RegistrationType, String AdmissionDate, String AdmissionTime, String ProcedureDate,
            String AdmissionWorkup, String AdditionalInformation, String ExpectedLengthOfStay, String LatexAllergy, String OnPrescriptionMedication,
            String IsolationPatient, String IsolationReason, String ProcedureCode, String ProcedureDescription, String Speciality, String InsuranceProvider,
            String InsurancePlan, String InsuranceNumber)
        {
            // Set before any return so the out parameter is always assigned, and stays empty
            // whenever the method returns true.
            errorMessage = "";
            //Warnings
            String Message = "{0} can only be {1} characters long. \"{2}\" may be truncated.";
            // LengthNullable treats null as length 0, so a null title passes; a five-character
            // title exceeds 4 and shows "Patient Title can only be 4 characters long." followed by
            // the title, without changing the value.
            if (PatientTitle.LengthNullable() > 4)
            {
                MessageBox.Show(String.Format(Message, "Patient Title", 4, PatientTitle), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientExternalId.LengthNullable() > 45)
            {
                MessageBox.Show(String.Format(Message, "Patient External Id", 45, PatientExternalId), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // The null and empty test comes before the Length read on the next check, so that read
            // can never hit a null first name.
            if (PatientFirstName == "" || PatientFirstName == null)
            {
                errorMessage = "First name can't be empty";
                return false;
            }
            // Uses Length directly because the check above has already returned for null or empty
            // values.
            if (PatientFirstName.Length > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient First Name", 30, PatientFirstName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientLastName == "" || PatientLastName == null)
            {
                errorMessage = "Last name can't be empty";
                return false;
            }
            if (PatientLastName.Length > 30)
            {

                MessageBox.Show(String.Format(Message, "Patient Last Name", 30, PatientLastName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientMiddleName.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient Middle Name", 30, PatientMiddleName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // An empty or null gender is allowed and skips the check; otherwise surrounding spaces
            // are trimmed and case is ignored, so " m " becomes "M" and passes while "Male"
            // becomes "MALE" and is rejected.
            if (PatientGender.LengthNullable() > 0 && PatientGender != null)
            {
                // This normalized value is only used for the comparison below; the caller's string
                // is what gets posted.
                PatientGender = PatientGender.Trim().ToUpper();
                if (PatientGender != "F" && PatientGender != "M" && PatientGender != "U")
                {
                    errorMessage = "Patient Sex can contain only following values: 'M, F, U' ";
                    return false;
                }
            }
            // From here to the end only over-length warnings appear apart from the latex check, so
            // none of these fields can stop the request on their own.
            if (PatientAddressLine1.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient Address Line1 ", 30, PatientAddressLine1), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientAddressLine2.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient Address Line 2 ", 30, PatientAddressLine2), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            if (PatientCity.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient City", 30, PatientCity), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientCountry.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient Country", 30, PatientCountry), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientCounty.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "PatientCounty", 30, PatientCounty), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientHomePhone.LengthNullable() > 18)
            {
                MessageBox.Show(String.Format(Message, "Patient Home Phone", 18, PatientHomePhone), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientMobilePhone.LengthNullable() > 18)
            {
                MessageBox.Show(String.Format(Message, "Patient Mobile Phone", 18, PatientMobilePhone), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (NOKFirstName.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "NOK First Name", 30, NOKFirstName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (NOKLastName.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "NOK Last Name", 30, NOKLastName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (NOKRelationToPatient.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "NOK Relation To Patient", 30, NOKRelationToPatient), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (NOKPhone.LengthNullable() > 18)
            {
                MessageBox.Show(String.Format(Message, "NOK Phone", 18, NOKPhone), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (GPFirstName.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "GP First Name", 30, GPFirstName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (GPLastName.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "GP Last Name", 30, GPLastName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (GPCity.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "GP City", 30, GPCity), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (GPCounty.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "GP County", 30, GPCounty), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (GPPhone.LengthNullable() > 18)
            {
                MessageBox.Show(String.Format(Message, "GP Phone", 18, GPPhone), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Free-text fields use a 150-character limit, longer than the 30 used for names,
            // addresses and places and the 18 used for phone numbers.
            if (AdmissionWorkup.LengthNullable() > 150)
            {
                MessageBox.Show(String.Format(Message, "Admission Workup", 150, AdmissionWorkup), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (AdditionalInformation.LengthNullable() > 150)
            {
                MessageBox.Show(String.Format(Message, "Additional Information", 150, AdditionalInformation), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Like gender, an empty or null value skips the check; " y" becomes "Y" and passes,
            // while "Yes" becomes "YES" and returns an error.
            if (LatexAllergy.LengthNullable() > 0)
            {
                LatexAllergy = LatexAllergy.Trim().ToUpper();
                if (LatexAllergy != "Y" && LatexAllergy != "N")
                {
                    errorMessage = "Latex Allergy can contain only following values: 'Y, N' ";
                    return false;
                }
            }
            if (ProcedureDescription.LengthNullable() > 150)
            {
                MessageBox.Show(String.Format(Message, "Procedure Description", 150, ProcedureDescription), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (InsuranceNumber.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Insurance Number", 30, InsuranceNumber), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Reaching this line means no blocking rule fired; warnings already shown do not
            // change the result.
            return true;
        }

        private static string BuildBookingPageUrl(string response)
        {
            // The two-argument Uri constructor performs standard relative resolution, so the
            // base's own path matters only when the response does not start with a slash.
            Uri target = new Uri(new Uri(serverUrl), response);
            // Absolute responses such as file: or mailto: addresses pass through resolution
            // unchanged, so this check is what keeps the shell from being asked to open them.
            if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps)
            {
                throw new InvalidOperationException("The booking server returned an unsupported address.");
            }
            // AbsoluteUri gives the escaped, fully qualified form that is passed to the shell.
            return target.AbsoluteUri;
        }

        /// <summary>
        /// Checks only the patient fields that ViewBookings takes, with the same order-dependent
        /// mix of warnings and blocking errors as ValidateCreateBookingValues. It adds a blocking
        /// birth date format check and a 7-character warning for the Eire code, which the create
        /// validator does not have.
        /// </summary>
        private bool ValidateViewBookingValues(out string errorMessage,
            String PatientExternalId, String PatientTitle, String PatientFirstName, String PatientLastName,
            String PatientMiddleName, String PatientBirthDate, String PatientGender, String PatientAddressLine1, String PatientAddressLine2,
            String PatientCity, String PatientCountry, String PatientCounty, String PatientEireCode, String PatientHomePhone, String PatientMobilePhone)
        {
            errorMessage = "";
            //Warnings
            DateTime newDate;
            String Message = "{0} can only be {1} characters long. \"{2}\" may be truncated.";
            if (PatientTitle.LengthNullable() > 4)
            {
                MessageBox.Show(String.Format(Message, "Patient Title", 4, PatientTitle), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientExternalId.LengthNullable() > 45)
            {
                MessageBox.Show(String.Format(Message, "Patient External Id", 45, PatientExternalId), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Checked before the Length read below so that read never sees null.
            if (PatientFirstName == "" || PatientFirstName == null)
            {
                errorMessage = "First name can't be empty";
                return false;
            }
            if (PatientFirstName.Length > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient First Name", 30, PatientFirstName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientLastName == "" || PatientLastName == null)
            {
                errorMessage = "Last name can't be empty";
                return false;
            }
            if (PatientLastName.Length > 30)
            {

                MessageBox.Show(String.Format(Message, "Patient Last Name", 30, PatientLastName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientMiddleName.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient Middle Name", 30, PatientMiddleName), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Same normalization as in the create validator: trimmed and upper-cased for
            // comparison only, with empty or null allowed.
            if (PatientGender.LengthNullable() > 0 && PatientGender != null)
            {
                PatientGender = PatientGender.Trim().ToUpper();
                if (PatientGender != "F" && PatientGender != "M" && PatientGender != "U")
                {
                    errorMessage = "Patient Sex can contain only following values: 'M, F, U' ";
                    return false;
                }
            }
            // An empty or null birth date skips this check. Otherwise the text must match
            // dd/MM/yyyy exactly under the invariant culture, so "05/11/1980" passes, while
            // "5/11/1980" fails because dd needs two digits. "1980-11-05" fails on the separators,
            // and a leading or trailing space fails because DateTimeStyles.None allows no extra
            // whitespace.
            if (PatientBirthDate.LengthNullable() > 0 && !DateTime.TryParseExact(PatientBirthDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out newDate))
            {
                errorMessage = "Birthdate has to be in the format: 'dd/mm/yyyy' ";
                return false;
            }

            if (PatientAddressLine1.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient Address Line1 ", 30, PatientAddressLine1), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientAddressLine2.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient Address Line 2 ", 30, PatientAddressLine2), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientCity.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient City", 30, PatientCity), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientCountry.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "Patient Country", 30, PatientCountry), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientCounty.LengthNullable() > 30)
            {
                MessageBox.Show(String.Format(Message, "PatientCounty", 30, PatientCounty), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // The limit of 7 matches the length of the Eircode postal format without a space, so a
            // code typed with its space (8 characters) triggers this warning.
            if (PatientEireCode.LengthNullable() > 7)
            {
                MessageBox.Show(String.Format(Message, "Patient Eire Code", 7, PatientEireCode), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientHomePhone.LengthNullable() > 18)
            {
                MessageBox.Show(String.Format(Message, "Patient Home Phone", 18, PatientHomePhone), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            if (PatientMobilePhone.LengthNullable() > 18)
            {
                MessageBox.Show(String.Format(Message, "Patient Mobile Phone", 18, PatientMobilePhone), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // As in the create validator, a true result may follow any number of warnings the user
            // has already dismissed.
            return true;
        }
        /// <summary>
        /// Opens patient booking view with patient information
        /// </summary>
        public void ViewBookings(String PatientExternalId, String PatientTitle, String PatientFirstName, String PatientLastName,
                String PatientMiddleName, String PatientBirthDate, String PatientGender, String PatientAddressLine1, String PatientAddressLine2,
            String PatientCity, String PatientCountry, String PatientCounty, String PatientEireCode, String PatientHomePhone, String PatientMobilePhone)
        {
            // Same error handling as CreateBooking: validation failures show a dialog and return,
            // while every exception is shown and then rethrown as a plain Exception.
            try
            {
                string errorMessage;
                if (ValidateViewBookingValues(out errorMessage,
                    PatientExternalId, PatientTitle, PatientFirstName, PatientLastName,
            PatientMiddleName, PatientBirthDate, PatientGender, PatientAddressLine1, PatientAddressLine2,
            PatientCity, PatientCountry, PatientCounty, PatientEireCode, PatientHomePhone, PatientMobilePhone))
                {
                    // This method does not set DefaultConnectionLimit or reassert the protocols,
                    // so the request relies on whatever process-wide values are in effect,
                    // including those set by the constructor.
                    string response = "";
                    using (WebClient http = new WebClient())
                    {
                        // Only the patient fields are posted, plus the version, under the same
                        // SDKFields keys CreateBooking uses for them, so the server receives
                        // identically named fields from both endpoints.
                        NameValueCollection param = new NameValueCollection();
                        param[SDKFields.SdkVersion] = sdkVersion;
                        param[SDKFields.PatientExternalId] = PatientExternalId;
                        param[SDKFields.PatientTitle] = PatientTitle;
                        param[SDKFields.PatientFirstName] = PatientFirstName;
                        param[SDKFields.PatientLastName] = PatientLastName;
                        param[SDKFields.PatientMiddleName] = PatientMiddleName;
                        param[SDKFields.PatientBirthDate] = PatientBirthDate;
                        param[SDKFields.PatientGender] = PatientGender;
                        param[SDKFields.PatientAddressLine1] = PatientAddressLine1;
                        param[SDKFields.PatientAddressLine2] = PatientAddressLine2;
                        param[SDKFields.PatientCity] = PatientCity;
                        param[SDKFields.PatientCountry] = PatientCountry;
                        param[SDKFields.PatientCounty] = PatientCounty;
                        param[SDKFields.PatientHomePhone] = PatientHomePhone;
                        param[SDKFields.PatientMobilePhone] = PatientMobilePhone;
                        param[SDKFields.PatientEireCode] = PatientEireCode;
                        // Blocks until the full response arrives; a connection failure or error
                        // status becomes a WebException handled by the catch below.
                        Byte[] responseBytes = http.UploadValues(viewBookingsUrl, param);
                        response = Encoding.Default.GetString(responseBytes);
                    }
                    // The response goes through the same resolution and scheme check as in
                    // CreateBooking before the shell opens it.
                    System.Diagnostics.Process.Start(BuildBookingPageUrl(response));
                }
                else
                {
                    // Returns without throwing after the dialog, so the caller sees no failure
                    // from a rejected input.
                    MessageBox.Show(errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception exep)
            {
                string errMessage = exep.Message;
                if (exep.InnerException != null)
                {
                    errMessage += ". " + exep.InnerException.Message;
                }
                MessageBox.Show(errMessage, "Unknown Error");
                // The rethrown Exception holds only the combined message text, not the original
                // exception as its inner exception.
                throw new Exception(errMessage);
            }
        }
    }

    /// <summary>
    /// Holds the form field names used as keys in the posted requests; the names are what the
    /// server receives, so changing one changes the request, and two members, NOKPhone and GPPhone,
    /// carry key strings that differ from their member names.
    /// </summary>
    public class SDKFields
    {
        /// <summary>
        /// Static readonly fields are assigned only in the static constructor below, which runs
        /// before any of them is first read.
        /// </summary>
        public static readonly string SdkVersion;
        public static readonly string PatientExternalId;
        public static readonly string PatientTitle;
        public static readonly string PatientFirstName;
        public static readonly string PatientLastName;
        public static readonly string PatientMiddleName;
        public static readonly string PatientBirthDate;
        public static readonly string PatientGender;
        public static readonly string PatientAddressLine1;
        public static readonly string PatientAddressLine2;
        public static readonly string PatientCity;
        public static readonly string PatientCountry;
        public static readonly string PatientCounty;
        public static readonly string PatientEireCode;
        public static readonly string PatientHomePhone;
        public static readonly string PatientMobilePhone;
        public static readonly string NOKFirstName;
        public static readonly string NOKLastName;
        public static readonly string NOKPhone;
        public static readonly string NOKRelationToPatient;
        public static readonly string GPFirstName;
        public static readonly string GPLastName;
        public static readonly string GPAddressLine1;
        public static readonly string GPAddressLine2;
        public static readonly string GPCity;
        public static readonly string GPCounty;
        public static readonly string GPPhone;
        public static readonly string InsuranceProvider;
        public static readonly string InsurancePlan;
        public static readonly string InsuranceNumber;
        public static readonly string AdmissionDate;
        public static readonly string AdmissionTime;
        public static readonly string ProcedureDate;
        public static readonly string AdditionalInformation;
        public static readonly string AdmissionWorkup;
        public static readonly string ExpectedLengthOfStay;
        public static readonly string LatexAllergy;
        public static readonly string OnPrescriptionMedication;
        public static readonly string IsolationPatient;
        public static readonly string IsolationReason;
        public static readonly string Speciality;
        public static readonly string RegistrationType;
        public static readonly string ProcedureCode;
        public static readonly string ProcedureDescription;
        /// <summary>
        /// Runs once per application domain before the first use of any field, so every key is set
        /// by the time BookingsManager builds a request.
        /// </summary>
        static SDKFields()
        {
            SdkVersion = "SdkVersion";
            PatientExternalId = "PatientExternalId";
            PatientTitle = "PatientTitle";
            PatientFirstName = "PatientFirstName";
            PatientLastName = "PatientLastName";
            PatientMiddleName = "PatientMiddleName";
            PatientBirthDate = "PatientBirthDate";
            PatientGender = "PatientGender";
            PatientAddressLine1 = "PatientAddressLine1";
            PatientAddressLine2 = "PatientAddressLine2";
            PatientCity = "PatientCity";
            PatientCountry = "PatientCountry";
            PatientCounty = "PatientCounty";
            PatientEireCode = "PatientEireCode";
            PatientHomePhone = "PatientHomePhone";
            PatientMobilePhone = "PatientMobilePhone";
            NOKFirstName = "NOKFirstName";
            NOKLastName = "NOKLastName";
            // The key sent for the next-of-kin phone is NOKHomePhone, not the member name.
            NOKPhone = "NOKHomePhone";
            NOKRelationToPatient = "NOKRelationToPatient";
            GPFirstName = "GPFirstName";
            GPLastName = "GPLastName";
            GPAddressLine1 = "GPAddressLine1";
            GPAddressLine2 = "GPAddressLine2";
            GPCity = "GPCity";
            GPCounty = "GPCounty";
            // The key sent for the GP phone is GPHomePhone, matching the pattern used for the
            // next-of-kin phone.
            GPPhone = "GPHomePhone";
            InsuranceProvider = "InsuranceProvider";
            InsurancePlan = "InsurancePlan";
            InsuranceNumber = "InsuranceNumber";
            AdmissionDate = "AdmissionDate";
            AdmissionTime = "AdmissionTime";
            ProcedureDate = "ProcedureDate";
            AdditionalInformation = "AdditionalInformation";
            AdmissionWorkup = "AdmissionWorkup";
            ExpectedLengthOfStay = "ExpectedLengthOfStay";
            LatexAllergy = "LatexAllergy";
            OnPrescriptionMedication = "OnPrescriptionMedication";
            IsolationPatient = "IsolationPatient";
            IsolationReason = "IsolationReason";
            Speciality = "Speciality";
            RegistrationType = "RegistrationType";
            ProcedureCode = "ProcedureCode";
            ProcedureDescription = "ProcedureDescription";
        }
    }
}
