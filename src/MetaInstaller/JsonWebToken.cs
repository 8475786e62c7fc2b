namespace Obrotro.MetaInstaller
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization.Json;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Reads the form of a JSON Web Token (header.payload.signature, each part base64url): used for the tokens the
    /// user pastes (the VDA's WebSocket enrolment token, the cloud identity token).
    /// </summary>
    internal static class JsonWebToken
    {
        /// <summary>
        /// Reads the token's payload; false when the token does not have the form of a JSON Web Token.
        /// </summary>
        public static bool TryReadPayload(string token, out XElement payload)
        {
            payload = null;
            if (string.IsNullOrWhiteSpace(token))
            {
                return false;
            }

            var parts = token.Trim().Split('.');
            if (parts.Length != 3 || parts[0].Length == 0 || parts[1].Length == 0 || parts[2].Length == 0)
            {
                return false;
            }

            XElement header;
            byte[] signature;
            if (!TryReadJson(parts[0], out header) || !TryReadJson(parts[1], out payload) || !TryDecode(parts[2], out signature))
            {
                payload = null;
                return false;
            }

            if (header.Element("alg") == null)
            {
                payload = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether the payload's "exp" claim (seconds since 1970, UTC) has passed.
        /// </summary>
        public static bool IsExpired(XElement payload)
        {
            var exp = payload == null ? null : payload.Element("exp");
            long seconds;
            if (exp == null || !long.TryParse(exp.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
            {
                return false;
            }

            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds) <= DateTime.UtcNow;
        }

        private static bool TryReadJson(string part, out XElement json)
        {
            json = null;
            byte[] bytes;
            if (!TryDecode(part, out bytes))
            {
                return false;
            }

            try
            {
                using (var reader = JsonReaderWriterFactory.CreateJsonReader(bytes, XmlDictionaryReaderQuotas.Max))
                {
                    json = XElement.Load(reader);
                }

                var type = json.Attribute("type");
                return type != null && type.Value == "object";
            }
            catch (Exception)
            {
                json = null;
                return false;
            }
        }

        private static bool TryDecode(string part, out byte[] bytes)
        {
            bytes = null;
            var base64 = part.Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2:
                    base64 += "==";
                    break;
                case 3:
                    base64 += "=";
                    break;
                case 1:
                    return false;
            }

            try
            {
                bytes = Convert.FromBase64String(base64);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
