/*
 * Holds a contact's identifier and a hashtable of its items.
 */
using System;
using System.Collections;

namespace Belvizo
{
    public class ContactDL
    {
        public String contactId;
        public Hashtable itemsContact = new Hashtable();

        public ContactDL() { }
    }
}
