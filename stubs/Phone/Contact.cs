// Stand-in for the phone's Pocket Outlook contacts, kept in the device folder's contacts.txt
// (format: PocketOutlook.cs and DeviceFolder.cs). The record keys are the property names below,
// e.g. "FileAs: Smith, John", "MobileTelephoneNumber: +1 555 0101", "Birthday: 1980-04-12".
// "Picture: file-name" names an image file in the device folder (or a full path); SetPicture copies
// the given image there as contact<Id><extension> and saves the contact.
using System;
using System.Drawing;
using System.IO;
using Microsoft.WindowsMobile;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class Contact : PimItem
    {
        internal const string File = "contacts.txt";

        /// <summary>
        /// A picture set before the contact was first stored: its bytes and extension.
        /// </summary>
        private byte[] pendingPicture;
        private string pendingExtension;

        public Contact()
        {
        }

        /// <summary>
        /// Loads the stored contact with that id; throws when there is none.
        /// </summary>
        public Contact(ItemId itemId)
            : base(itemId, File)
        {
        }

        internal Contact(int id, Record record)
            : base(id, record)
        {
        }

        internal override string FileName
        {
            get { return File; }
        }

        /// <summary>
        /// The picture file loaded into a new Bitmap; null when the contact has none or the file is
        /// missing.
        /// </summary>
        public Bitmap Picture
        {
            get
            {
                if (this.pendingPicture != null)
                {
                    return LoadBitmap(this.pendingPicture);
                }
                string name = this.record.Get("Picture");
                if (name == null)
                {
                    return null;
                }
                string path = Path.Combine(DeviceFolder.Root, name);
                return System.IO.File.Exists(path) ? LoadBitmap(System.IO.File.ReadAllBytes(path)) : null;
            }
        }

        /// <summary>
        /// Copies the image at path into the device folder and records it. A stored contact is
        /// saved at once; a new one when it is added.
        /// </summary>
        public void SetPicture(string path)
        {
            this.pendingPicture = System.IO.File.ReadAllBytes(path);
            this.pendingExtension = Path.GetExtension(path);
            if (this.id > 0)
            {
                this.Update();
            }
        }

        internal override void BeforeSave()
        {
            if (this.pendingPicture != null)
            {
                string name = "contact" + this.id + this.pendingExtension;
                Directory.CreateDirectory(DeviceFolder.Root);
                System.IO.File.WriteAllBytes(Path.Combine(DeviceFolder.Root, name), this.pendingPicture);
                this.record.Set("Picture", name);
                this.pendingPicture = null;
            }
        }

        private static Bitmap LoadBitmap(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            using (Image image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }

        public DateTime Birthday
        {
            get { return this.GetDate(); }
            set { this.SetDate(value); }
        }

        public DateTime Anniversary
        {
            get { return this.GetDate(); }
            set { this.SetDate(value); }
        }

        public string Title
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string FirstName
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string MiddleName
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string LastName
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Nickname
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Suffix
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string CompanyName
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Department
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string JobTitle
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string FileAs
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string OfficeLocation
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Manager
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string AssistantName
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Spouse
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Children
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Categories
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string RingTone
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string GovernmentId
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string AccountName
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string CustomerId
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string BusinessTelephoneNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Business2TelephoneNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string BusinessFaxNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string MobileTelephoneNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string HomeTelephoneNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Home2TelephoneNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string HomeFaxNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string PagerNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string CarTelephoneNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string CompanyTelephoneNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string RadioTelephoneNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string AssistantTelephoneNumber
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string IM1Address
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string IM2Address
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string IM3Address
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Email1Address
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Email2Address
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string Email3Address
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string BusinessAddressStreet
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string BusinessAddressCity
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string BusinessAddressState
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string BusinessAddressPostalCode
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string BusinessAddressCountry
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string HomeAddressStreet
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string HomeAddressCity
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string HomeAddressState
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string HomeAddressPostalCode
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string HomeAddressCountry
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string OtherAddressStreet
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string OtherAddressCity
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string OtherAddressState
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string OtherAddressPostalCode
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }

        public string OtherAddressCountry
        {
            get { return this.GetText(); }
            set { this.SetText(value); }
        }
    }
}
