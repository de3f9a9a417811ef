namespace Talrotrolp.Bravelor.Internal.Infrastructure.Messages.Apinisvc
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// SOR object that is used to keep configuration information
    /// The configuration information contained here is: playlist, playlistId and source
    /// </summary>
    internal sealed class Configuration
    {
        public Configuration()
        {
            // All three members start non-null, so a fresh object prints as "Playlist: [],
            // PlaylistId: , Source: ".
            this.Playlist = new List<HostGroup>();
            this.PlaylistId = string.Empty;
            this.Source = string.Empty;
        }

        /// <summary>
        /// Gets or sets playlist of host groups
        /// </summary>
        public List<HostGroup> Playlist { get; set; }

        /// <summary>
        /// Gets or sets the playlist id
        /// </summary>
        public string PlaylistId { get; set; }

        /// <summary>
        /// Gets or sets the source of the playlist
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Return string representation of SOR
        /// </summary>
        /// <returns>Return string representation of SOR</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Configuration = {");
            // The setter can assign null, so a null list is printed as an empty bracket pair
            // instead of throwing; each host group is printed through its own ToString.
            string playlist = this.Playlist != null ? string.Join(", ", this.Playlist) : string.Empty;
            sb.Append("Playlist: [" + playlist + "], ");
            sb.Append("PlaylistId: " + this.PlaylistId + ", ");
            sb.Append("Source: " + this.Source);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
