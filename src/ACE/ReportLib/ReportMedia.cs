using System;
using System.Collections.Generic;
using System.Reflection;

namespace ACE.ReportLib
{
    /// <summary>
    /// Contact media of a collection or report, and the logo pictures a tailored report shows.
    /// Names that callers spell differently for one medium share its value; the first name of a
    /// value is the one the database keeps.
    /// </summary>
    public enum Media
    {
        call,
        email,
        chat,
        Cg_Logo,
        Custom,
        Idc_Logo,

        Call = call,
        ContactCenterCall = call,
        Email = email,
        Chat = chat
    }

    /// <summary>
    /// Direction of a contact medium, and where a logo of a tailored report is placed.
    /// </summary>
    public enum Direction
    {
        incoming,
        outgoing,
        campaign,
        Header,
        Footer,
        Disclaimer,

        Incoming = incoming,
        Inbound = incoming,
        Outgoing = outgoing,
        Outbound = outgoing,
        Campaign = campaign
    }

    /// <summary>
    /// A medium with its direction. The database form is "media:direction", lists of them joined
    /// by ",".
    /// </summary>
    public class ReportMedia
    {
        public Media Media { get; private set; }
        public Direction Direction { get; private set; }

        public ReportMedia(Media media, Direction direction)
        {
            Media = media;
            Direction = direction;
        }

        public override string ToString()
        {
            return DbName(Media) + ":" + DbName(Direction);
        }

        /// <summary>
        /// Reads "call:incoming,chat:incoming"; an empty text gives an empty list.
        /// </summary>
        public static List<ReportMedia> ListFromString(string text)
        {
            List<ReportMedia> list = new List<ReportMedia>();
            foreach (string pair in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(':');
                list.Add(new ReportMedia((Media)Enum.Parse(typeof(Media), parts[0]), (Direction)Enum.Parse(typeof(Direction), parts[1])));
            }
            return list;
        }

        /// <summary>
        /// The first name the enum declares for the value; ToString may give any of its aliases.
        /// </summary>
        internal static string DbName(Enum value)
        {
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetValue(null).Equals(value))
                    return field.Name;
            }
            return value.ToString();
        }
    }
}
