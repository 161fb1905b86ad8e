using System;
using System.Runtime.Serialization;

namespace Configuration
{
    [DataContract]
    public class Annotation
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string CreatedBy { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }

        [DataMember]
        public DateTime ModifiedDate { get; set; }

        [DataMember]
        public int? Page { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public string Body { get; set; }

        [DataMember]
        public AnnotationConfiguration AnnotationConfiguration { get; set; }

        /// <summary>
        /// CreatedDate defaults to the time of construction in UTC; ModifiedDate stays at
        /// DateTime.MinValue until CopyTo changes something.
        /// </summary>
        public Annotation()
        {
            this.CreatedDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Overlays only the non-null fields of this annotation onto the target, so a partial edit
        /// keeps the target's other values. Returns true and stamps ModifiedDate when at least one
        /// field was copied.
        /// </summary>
        public bool CopyTo(Annotation annotation)
        {
            var twoStage = false;

            // Id and CreatedDate are never copied, so the target keeps its identity and creation
            // time.
            if (CreatedBy != null)
            {
                annotation.CreatedBy = CreatedBy;
                twoStage = true;
            }
            if (ModifiedBy != null)
            {
                annotation.ModifiedBy = ModifiedBy;
                twoStage = true;
            }
            if (Page != null)
            {
                annotation.Page = Page;
                twoStage = true;
            }
            if (Header != null)
            {
                annotation.Header = Header;
                twoStage = true;
            }
            if (Body != null)
            {
                annotation.Body = Body;
                twoStage = true;
            }
            // The configuration is cloned, not shared, so later edits to this instance do not
            // reach the target.
            if (this.AnnotationConfiguration != null)
            {
                annotation.AnnotationConfiguration = this.AnnotationConfiguration.Clone();
                twoStage = true;
            }

            if (twoStage)
            {
                annotation.ModifiedDate = DateTime.UtcNow;
            }

            return twoStage;
        }


        public Annotation Clone()
        {
            return new Annotation
            {
                Id = Id,
                CreatedBy = CreatedBy,
                CreatedDate = CreatedDate,
                ModifiedBy = ModifiedBy,
                ModifiedDate = ModifiedDate,
                Page = Page,
                Header = Header,
                Body = Body,
                AnnotationConfiguration = AnnotationConfiguration?.Clone()
            };
        }
    }
}
