/*
 * Declares the COM-facing contract for sending patient, next-of-kin, GP, admission, procedure and
 * insurance details to create a booking, and for asking to view a patient's bookings. Every value
 * is passed as a string, and neither call returns anything to the caller.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace OnlineBooking.SDK
{
    /// <summary>
    /// Dual lets COM clients bind early through the vtable or late through IDispatch, so scripting
    /// callers can invoke these methods by name.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IBookingsManager{

        /// <summary>
        /// Dates, times and yes/no fields such as LatexAllergy arrive as plain text, so the
        /// implementation must parse and validate them.
        /// </summary>
        void CreateBooking (string PatientExternalId, string PatientTitle, string PatientFirstName, string PatientLastName,
            string PatientMiddleName,
            string PatientBirthDate, string PatientGender, string PatientAddressLine1, string PatientAddressLine2,
            string PatientCity,
            string PatientCountry, string PatientCounty, string PatientEireCode, string PatientHomePhone,
            string PatientMobilePhone,
            string NOKFirstName, string NOKLastName, string NOKRelationToPatient, string NOKPhone, string GPFirstName,
            string GPLastName,
            string GPAddressLine1,
            string GPAddressLine2, string GPCity, string GPCounty, string GPPhone, string RegistrationType,
            string AdmissionDate, string AdmissionTime, string ProcedureDate, string AdmissionWorkup,
            string AdditionalInformation, string ExpectedLengthOfStay,
            string LatexAllergy, string OnPrescriptionMedication, string IsolationPatient, string IsolationReason,
            string ProcedureCode,
            string ProcedureDescription, string Speciality, string InsuranceProvider, string InsurancePlan,
            string InsuranceNumber);

        /// <summary>
        /// The fifteen parameters match the first fifteen of CreateBooking in name and order, so
        /// one patient record can feed both calls.
        /// </summary>
        void ViewBookings(string PatientExternalId, string PatientTitle, string PatientFirstName,
            string PatientLastName,
            string PatientMiddleName, string PatientBirthDate, string PatientGender,
            string PatientAddressLine1, string PatientAddressLine2, string PatientCity,string PatientCountry,
            string PatientCounty, string PatientEireCode, string PatientHomePhone, string PatientMobilePhone);
    }
}
