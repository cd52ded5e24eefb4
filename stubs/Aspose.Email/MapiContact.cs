// Stand-in for Aspose.Email (needs a paid licence key, not to be used): a contact and the
// groups of fields the program fills. Saved as an Outlook contact .msg through MsgKit or as
// vCard 3.0 text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Aspose.Email.Mapi
{
    public class MapiContact : MapiMessageItemBase
    {
        private readonly MapiContactNameInfo nameInfo = new MapiContactNameInfo();
        private readonly MapiContactProfessionalInfo professionalInfo = new MapiContactProfessionalInfo();
        private readonly MapiContactPersonalInfo personalInfo = new MapiContactPersonalInfo();
        private readonly MapiContactTelephones telephones = new MapiContactTelephones();
        private readonly MapiContactElectronicAddresses electronicAddresses = new MapiContactElectronicAddresses();
        private readonly MapiContactEvents events = new MapiContactEvents();
        private readonly MapiContactPhysicalAddresses physicalAddresses = new MapiContactPhysicalAddresses();

        public MapiContact()
        {
        }

        public string Body { get; set; }

        public MapiContactNameInfo NameInfo
        {
            get { return nameInfo; }
        }

        public MapiContactProfessionalInfo ProfessionalInfo
        {
            get { return professionalInfo; }
        }

        public MapiContactPersonalInfo PersonalInfo
        {
            get { return personalInfo; }
        }

        public MapiContactTelephones Telephones
        {
            get { return telephones; }
        }

        public MapiContactElectronicAddresses ElectronicAddresses
        {
            get { return electronicAddresses; }
        }

        public MapiContactEvents Events
        {
            get { return events; }
        }

        public MapiContactPhysicalAddresses PhysicalAddresses
        {
            get { return physicalAddresses; }
        }

        internal override string MessageClass
        {
            get { return "IPM.Contact"; }
        }

        public void Save(string path, ContactSaveFormat format)
        {
            if (format == ContactSaveFormat.VCard)
            {
                File.WriteAllText(path, ToVCard(), new UTF8Encoding(false));
            }
            else
            {
                File.WriteAllBytes(path, ToMsgBytes());
            }
        }

        // The name shown for the contact: given name, initials and surname, or failing those
        // the nickname, the company or the e-mail address.
        private string FullName()
        {
            List<string> parts = new List<string>();
            foreach (string part in new string[] { nameInfo.GivenName, nameInfo.Initials, nameInfo.Surname })
            {
                if (!string.IsNullOrEmpty(part))
                {
                    parts.Add(part);
                }
            }
            if (parts.Count > 0)
            {
                return string.Join(" ", parts.ToArray());
            }
            foreach (string other in new string[] { nameInfo.Nickname, professionalInfo.CompanyName, electronicAddresses.Email1.DisplayName, electronicAddresses.Email1.EmailAddress })
            {
                if (!string.IsNullOrEmpty(other))
                {
                    return other;
                }
            }
            return "";
        }

        internal override byte[] ToMsgBytes()
        {
            using (MsgKit.Contact contact = new MsgKit.Contact(null, FullName(), false, false))
            {
                contact.BodyText = Body;
                contact.GivenName = nameInfo.GivenName;
                contact.Initials = nameInfo.Initials;
                contact.SurName = nameInfo.Surname;
                contact.NickName = nameInfo.Nickname;
                contact.Title = professionalInfo.Title;
                contact.DepartmentName = professionalInfo.DepartmentName;
                if (!string.IsNullOrEmpty(professionalInfo.CompanyName))
                {
                    contact.CompanyMain = new MsgKit.ContactCompanyMain();
                    contact.CompanyMain.Name = professionalInfo.CompanyName;
                }
                contact.SpouseName = personalInfo.SpouseName;
                if (personalInfo.Children != null)
                {
                    contact.ChildrensNames = new List<string>(personalInfo.Children);
                }
                contact.PersonalHomePage = personalInfo.PersonalHomePage;
                contact.CarTelePhoneNumber = telephones.CarTelephoneNumber;
                contact.OfficeTelephoneNumber = telephones.Business2TelephoneNumber;
                contact.TTYTDDPhoneNumber = telephones.TtyTddPhoneNumber;
                contact.PagerTelephoneNumber = telephones.PagerTelephoneNumber;
                if (events.Birthday != default(DateTime))
                {
                    contact.BirthDay = events.Birthday;
                }
                if (events.WeddingAnniversary != default(DateTime))
                {
                    contact.WeddingAnniversary = events.WeddingAnniversary;
                }
                MapiContactEmail email1 = electronicAddresses.Email1;
                if (!string.IsNullOrEmpty(email1.EmailAddress) || !string.IsNullOrEmpty(email1.DisplayName))
                {
                    contact.Email1 = new MsgKit.Address(email1.EmailAddress ?? "", email1.DisplayName ?? "", MsgKit.Enums.AddressType.Smtp);
                }

                // The work address goes both to the work (named) and the business (tagged)
                // address properties, which Outlook shows as one; MsgKit writes the state only
                // for the business one.
                MapiContactAddress work = physicalAddresses.WorkAddress;
                contact.Work = new MsgKit.ContactWork();
                contact.Work.Address = work.Address;
                contact.Work.Street = work.Street;
                contact.Work.City = work.City;
                contact.Work.PostalCode = work.PostalCode;
                contact.Work.Country = work.Country;
                contact.Business = new MsgKit.ContactBusiness();
                contact.Business.Address = work.Address;
                contact.Business.Street = work.Street;
                contact.Business.City = work.City;
                contact.Business.State = work.StateOrProvince;
                contact.Business.PostalCode = work.PostalCode;
                contact.Business.Country = work.Country;
                contact.Business.TelephoneNumber = telephones.BusinessTelephoneNumber;
                contact.Business.FaxNumber = electronicAddresses.BusinessFax.FaxNumber;

                // MsgKit has no public way to write the home state, so the .msg goes without it
                // (the vCard keeps it).
                MapiContactAddress home = physicalAddresses.HomeAddress;
                contact.Home = new MsgKit.ContactHome();
                contact.Home.Address = home.Address;
                contact.Home.Street = home.Street;
                contact.Home.City = home.City;
                contact.Home.PostalCode = home.PostalCode;
                contact.Home.Country = home.Country;
                contact.Home.TelephoneNumber = telephones.HomeTelephoneNumber;
                contact.Home.FaxNumber = electronicAddresses.HomeFax.FaxNumber;

                MapiContactAddress other = physicalAddresses.OtherAddress;
                contact.Other = new MsgKit.ContactOther();
                contact.Other.Address = other.Address;
                contact.Other.Street = other.Street;
                contact.Other.City = other.City;
                contact.Other.State = other.StateOrProvince;
                contact.Other.PostalCode = other.PostalCode;
                contact.Other.Country = other.Country;

                CopyAttachmentsTo(contact);
                return SaveToBytes(contact.Save);
            }
        }

        // vCard 3.0 (RFC 2426) of the fields that were set; attachments are not carried.
        private string ToVCard()
        {
            StringBuilder card = new StringBuilder();
            card.Append("BEGIN:VCARD\r\n");
            card.Append("VERSION:3.0\r\n");
            card.Append("FN:" + Escape(FullName()) + "\r\n");
            card.Append("N:" + Escape(nameInfo.Surname) + ";" + Escape(nameInfo.GivenName) + ";" + Escape(nameInfo.Initials) + ";;\r\n");
            AppendLine(card, "NICKNAME", nameInfo.Nickname);
            if (!string.IsNullOrEmpty(professionalInfo.CompanyName) || !string.IsNullOrEmpty(professionalInfo.DepartmentName))
            {
                card.Append("ORG:" + Escape(professionalInfo.CompanyName) + ";" + Escape(professionalInfo.DepartmentName) + "\r\n");
            }
            AppendLine(card, "TITLE", professionalInfo.Title);
            AppendLine(card, "TEL;TYPE=WORK,VOICE", telephones.BusinessTelephoneNumber);
            AppendLine(card, "TEL;TYPE=WORK,VOICE", telephones.Business2TelephoneNumber);
            AppendLine(card, "TEL;TYPE=HOME,VOICE", telephones.HomeTelephoneNumber);
            AppendLine(card, "TEL;TYPE=CAR", telephones.CarTelephoneNumber);
            AppendLine(card, "TEL;TYPE=PAGER", telephones.PagerTelephoneNumber);
            AppendLine(card, "TEL;TYPE=X-TTYTDD", telephones.TtyTddPhoneNumber);
            AppendLine(card, "TEL;TYPE=WORK,FAX", electronicAddresses.BusinessFax.FaxNumber);
            AppendLine(card, "TEL;TYPE=HOME,FAX", electronicAddresses.HomeFax.FaxNumber);
            // vCard has no display name for an address, so that name stands in only when no
            // address was given.
            string email = electronicAddresses.Email1.EmailAddress;
            AppendLine(card, "EMAIL;TYPE=INTERNET", string.IsNullOrEmpty(email) ? electronicAddresses.Email1.DisplayName : email);
            AppendAddress(card, "HOME", physicalAddresses.HomeAddress);
            AppendAddress(card, "WORK", physicalAddresses.WorkAddress);
            AppendAddress(card, "X-OTHER", physicalAddresses.OtherAddress);
            if (events.Birthday != default(DateTime))
            {
                card.Append("BDAY:" + events.Birthday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\r\n");
            }
            if (events.WeddingAnniversary != default(DateTime))
            {
                card.Append("X-ANNIVERSARY:" + events.WeddingAnniversary.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\r\n");
            }
            AppendLine(card, "X-SPOUSE", personalInfo.SpouseName);
            if (personalInfo.Children != null && personalInfo.Children.Length > 0)
            {
                List<string> children = new List<string>();
                foreach (string child in personalInfo.Children)
                {
                    children.Add(Escape(child));
                }
                card.Append("X-CHILDREN:" + string.Join(",", children.ToArray()) + "\r\n");
            }
            AppendLine(card, "URL", personalInfo.PersonalHomePage);
            AppendLine(card, "NOTE", Body);
            card.Append("END:VCARD\r\n");
            return card.ToString();
        }

        // ADR holds the parts (post box; extended; street; city; region; postal code;
        // country); the free-form address text goes to LABEL.
        private static void AppendAddress(StringBuilder card, string type, MapiContactAddress address)
        {
            if (!string.IsNullOrEmpty(address.Street) || !string.IsNullOrEmpty(address.City) || !string.IsNullOrEmpty(address.StateOrProvince) || !string.IsNullOrEmpty(address.PostalCode) || !string.IsNullOrEmpty(address.Country))
            {
                card.Append("ADR;TYPE=" + type + ":;;" + Escape(address.Street) + ";" + Escape(address.City) + ";" + Escape(address.StateOrProvince) + ";" + Escape(address.PostalCode) + ";" + Escape(address.Country) + "\r\n");
            }
            AppendLine(card, "LABEL;TYPE=" + type, address.Address);
        }

        private static void AppendLine(StringBuilder card, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                card.Append(name + ":" + Escape(value) + "\r\n");
            }
        }

        private static string Escape(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }
    }

    public class MapiContactNameInfo
    {
        internal MapiContactNameInfo()
        {
        }

        public string Nickname { get; set; }

        public string GivenName { get; set; }

        public string Initials { get; set; }

        public string Surname { get; set; }
    }

    public class MapiContactProfessionalInfo
    {
        internal MapiContactProfessionalInfo()
        {
        }

        public string CompanyName { get; set; }

        public string Title { get; set; }

        public string DepartmentName { get; set; }
    }

    public class MapiContactPersonalInfo
    {
        internal MapiContactPersonalInfo()
        {
        }

        public string SpouseName { get; set; }

        public string[] Children { get; set; }

        public string PersonalHomePage { get; set; }
    }

    public class MapiContactTelephones
    {
        internal MapiContactTelephones()
        {
        }

        public string BusinessTelephoneNumber { get; set; }

        public string CarTelephoneNumber { get; set; }

        public string Business2TelephoneNumber { get; set; }

        public string HomeTelephoneNumber { get; set; }

        public string TtyTddPhoneNumber { get; set; }

        public string PagerTelephoneNumber { get; set; }
    }

    public class MapiContactElectronicAddresses
    {
        private readonly MapiContactFax businessFax = new MapiContactFax();
        private readonly MapiContactFax homeFax = new MapiContactFax();
        private readonly MapiContactEmail email1 = new MapiContactEmail();

        internal MapiContactElectronicAddresses()
        {
        }

        public MapiContactFax BusinessFax
        {
            get { return businessFax; }
        }

        public MapiContactFax HomeFax
        {
            get { return homeFax; }
        }

        public MapiContactEmail Email1
        {
            get { return email1; }
        }
    }

    public class MapiContactFax
    {
        internal MapiContactFax()
        {
        }

        public string FaxNumber { get; set; }
    }

    public class MapiContactEmail
    {
        internal MapiContactEmail()
        {
        }

        public string DisplayName { get; set; }

        public string EmailAddress { get; set; }
    }

    public class MapiContactEvents
    {
        internal MapiContactEvents()
        {
        }

        public DateTime Birthday { get; set; }

        public DateTime WeddingAnniversary { get; set; }
    }

    public class MapiContactPhysicalAddresses
    {
        private readonly MapiContactAddress homeAddress = new MapiContactAddress();
        private readonly MapiContactAddress workAddress = new MapiContactAddress();
        private readonly MapiContactAddress otherAddress = new MapiContactAddress();

        internal MapiContactPhysicalAddresses()
        {
        }

        public MapiContactAddress HomeAddress
        {
            get { return homeAddress; }
        }

        public MapiContactAddress WorkAddress
        {
            get { return workAddress; }
        }

        public MapiContactAddress OtherAddress
        {
            get { return otherAddress; }
        }
    }

    public class MapiContactAddress
    {
        internal MapiContactAddress()
        {
        }

        public string Address { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string StateOrProvince { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }
    }
}
