/*
 * Pairs a profile id with the computers it covers. Computers starts as an empty array.
 */
using System;

namespace SELLARIO.Settings.Models.Profiles
{
    public class HeaderAlertProfileCount
    {
        public class Computer
        {
            public string Hid { get; set; }

            public string ComputerName { get; set; }
        }

        public HeaderAlertProfileCount()
        {
            Computers = new Computer[0];
        }

        public Guid Id { get; set; }

        public Computer[] Computers { get; set; }
    }
}
