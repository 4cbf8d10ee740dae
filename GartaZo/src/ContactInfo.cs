using System;
using System.Xml;

namespace GartaZo
{
	/// <summary>
	/// This is a read-only contact record, and its fields are only ever filled from the XML in the
	/// constructor.
	/// </summary>
	public class ContactInfo
	{
        private string firstName;
        /// <summary>
        /// First name for this Contact.
        /// </summary>
        public string FirstName
        {
            get { return firstName; }
        }

        private string lastName;
        /// <summary>
        /// Last name for this Contact.
        /// </summary>
        public string LastName
        {
            get { return lastName; }
        }

        private string middleInitial;
        /// <summary>
        /// Middle initial for this Contact.
        /// </summary>
        public string MiddleInitial
        {
            get { return middleInitial; }
        }

        private string phoneNumber;
        /// <summary>
        /// Phone number for this Contact.
        /// </summary>
        public string PhoneNumber
        {
            get { return phoneNumber; }
        }

        private string emailAddress;
        /// <summary>
        /// Email address for this Contact.
        /// </summary>
        public string EmailAddress
        {
            get { return emailAddress; }
        }

        private EmailFormat emailFormat;
        /// <summary>
        /// Email format that files for this Contact be sent.
        /// </summary>
        public EmailFormat EmailFormat
        {
            get { return emailFormat; }
        }

        private string addressLine1;
        /// <summary>
        /// Address Line 1 for this Contact.
        /// </summary>
        public string AddressLine1
        {
            get { return addressLine1; }
        }

        private string addressLine2;
        /// <summary>
        /// Address Line 2 for this Contact.
        /// </summary>
        public string AddressLine2
        {
            get { return addressLine2; }
        }

        private string city;
        /// <summary>
        /// City for this Contact.
        /// </summary>
        public string City
        {
            get { return city; }
        }

        private string state;
        /// <summary>
        /// State for this Contact.
        /// </summary>
        public string State
        {
            get { return state; }
        }

        private Countries country;
        /// <summary>
        /// Country for this Contact.
        /// </summary>
        public Countries Country
        {
            get { return country; }
        }

        private string postalCode;
        /// <summary>
        /// Postal Code for this Contact's country.
        /// </summary>
        public string PostalCode
        {
            get { return postalCode; }
        }

        /// <summary>
        /// Every named child element must exist. If one is missing, SelectSingleNode returns null
        /// and reading InnerText throws.
        /// </summary>
        internal ContactInfo(XmlNode data)
        {
            firstName = data.SelectSingleNode("FirstName").InnerText;
            lastName = data.SelectSingleNode("LastName").InnerText;
            middleInitial = data.SelectSingleNode("MiddleInitial").InnerText;
            phoneNumber = data.SelectSingleNode("PhoneNumber").InnerText;
            emailAddress = data.SelectSingleNode("EmailAddress").InnerText;
            // Enum.Parse matches a member name regardless of case. A numeric string also parses,
            // even one that matches no defined member, and empty or unknown text throws.
            emailFormat = (EmailFormat)Enum.Parse(typeof(EmailFormat),data.SelectSingleNode("EmailFormat").InnerText,true);
            addressLine1 = data.SelectSingleNode("AddressLine1").InnerText;
            addressLine2 = data.SelectSingleNode("AddressLine2").InnerText;
            city = data.SelectSingleNode("City").InnerText;
            state = data.SelectSingleNode("State").InnerText;
            // The country arrives as an integer CountryID and is cast straight to Countries. The
            // cast does not check that the number is a defined member.
            country = (Countries)Int32.Parse(data.SelectSingleNode("CountryID").InnerText);
            postalCode = data.SelectSingleNode("PostalCode").InnerText;            
        }
    }
}    
