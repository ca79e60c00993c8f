using System;

namespace CallaRen.Data.Entities
{
	public class DeviceEntity : BaseEntity
	{
		public string AdditionalInfo { get; set; }
		public string CustomerId { get; set; }
		public string TenantId { get; set; }
		public string Name { get; set; }
		public string CustomName { get; set; }
		public string SerialNumber { get; set; }
		public string Type { get; set; }
		/// <summary>
		/// The device profile as text, as the mapper assigns it.
		/// </summary>
		public string Profile { get; set; }
		public string Label { get; set; }
		public string ThumbnailUrl { get; set; }
		public bool TypeFixed { get; set; }
		public bool Active { get; set; }

	}
}
