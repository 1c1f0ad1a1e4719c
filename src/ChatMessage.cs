using Newtonsoft.Json;
using System.Windows;

namespace GreenCord__Client_
{
    public class ChatMessage
    {
        public string Author { get; set; }
        public string AuthorUsername { get; set; }
        public string Content { get; set; }
        public string Timestamp { get; set; }

        // Мы игнорируем их при сериализации в JSON с помощью [JsonIgnore],
        // так как они нужны только для отображения в UI.

        [JsonIgnore]
        public HorizontalAlignment Alignment { get; set; }

        /// <summary>
        /// Kept as a string so a binding can take a colour name or hex value; set per message for
        /// the UI and never sent.
        /// </summary>
        [JsonIgnore]
        public string Background { get; set; }
    }
}
