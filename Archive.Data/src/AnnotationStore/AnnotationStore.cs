/*
 * Keeps a document's annotations as a JSON list, read from a BinarySection or the base stream and
 * cached by annotation id on first use. A lazy page index and highestPage serve page-range
 * queries. Each successful edit stores clones, drops the page index, recomputes highestPage and
 * rewrites the whole list via Save.
 */
using System;
using System.Collections.Generic;
using Configuration;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using System.Text;
using Tools.Utilities.BinaryStore;
using Tools.Utilities.Util;

namespace Archive.Data.AnnotationStore
{
	public class AnnotationStore : Store, IAnnotationStore
	{
		/// <summary>
		/// Non-null only via the section constructor, whose base stream is null; reads and saves
		/// then use the section instead of str.
		/// </summary>
		private BinarySection section;

		public AnnotationStore(BinarySection section) : base(null)
		{
			this.section = section;
		}

		public AnnotationStore(Stream str) : base(str) { }

		/// <summary>
		/// Loading here also sets highestPage, so any read of highestPage needs this property
		/// touched first.
		/// </summary>
		private Dictionary<string, Annotation> AnnotationDict => this.annotationDict ?? (this.annotationDict = this.GetAnnotations());

		private Dictionary<int, List<Annotation>> AnnotationsByPage => this.annotationsByPage ?? (this.annotationsByPage = this.GetAnnotationsByPage());

		private Dictionary<string, Annotation> annotationDict;

		private Dictionary<int, List<Annotation>> annotationsByPage;

		/// <summary>
		/// Highest page number of the notes, found at load and after each edit; stays -1 when no
		/// note has a page.
		/// </summary>
		private int highestPage = -1;


		private string GetText()
		{
			if (section != null)
				return section.GetText();
			else if (str.Length > 0)
			{
				str.Seek(0, SeekOrigin.Begin);
				using (var reader = new StreamReader(new NonClosingStreamDecorator(str)))
					return reader.ReadToEnd();
			}
			else
				return null;
		}

		private Dictionary<string, Annotation> GetAnnotations()
		{
			var text = this.GetText();
			if (!string.IsNullOrWhiteSpace(text))
				return JsonConvert.DeserializeObject<List<Annotation>>(text).ToDictionary(a =>
				{
					// A missing page maps to -2, which never exceeds the initial -1, so Page.Value
					// is read only when it is set.
					if (a.Page.GetValueOrDefault(-2) > this.highestPage)
						this.highestPage = a.Page.Value;
					return a.Id;
				});
			else
				return new Dictionary<string, Annotation>();
		}

		private Dictionary<int, List<Annotation>> GetAnnotationsByPage()
		{
			var dict = new Dictionary<int, List<Annotation>>();
			foreach (var annotation in this.AnnotationDict.Values)
			{
				// Pageless annotations share key -2, which GetAnnotations(-2, ...) returns.
				var page = annotation.Page.GetValueOrDefault(-2);
				if (dict.TryGetValue(page, out var annotations))
					annotations.Add(annotation);
				else
					dict.Add(page, new List<Annotation> { annotation });
			}
			return dict;
		}

		private void Save()
		{
			if (section != null)
			{ // temporary section suppport
				if (AnnotationDict.Count > 0)
				{
					var annotations = AnnotationDict.Values.ToList();
					this.section.SetText(JsonConvert.SerializeObject(annotations));
				}
				else
					section.SetBytes(new byte[] { });
			}
			else
			{
				str.Seek(0, SeekOrigin.Begin);
				if (AnnotationDict.Count > 0)
				{
					using (var writer = new StreamWriter(new NonClosingStreamDecorator(str), Encoding.UTF8))
					{
						var annotations = AnnotationDict.Values.ToList();
						writer.Write(JsonConvert.SerializeObject(annotations));
					}
				}
				// Cuts off any tail left by longer earlier content; with no annotations the stream
				// ends up empty. Only this branch raises Changed.
				str.SetLength(str.Position);
				RaiseChanged();
			}
		}

		public Annotation GetAnnotation(string annotationId) => this.AnnotationDict.TryGetValue(annotationId, out var a) ? a : null;

		public IEnumerable<Annotation> GetAnnotations(int start, int count)
		{
			var annotationDict = this.AnnotationDict;
			// Start below -2 yields the pageless annotations followed by the numbered ones; start
			// -2 yields only the pageless ones.
			if (annotationDict.Count < 1)
				return Enumerable.Empty<Annotation>();
			else if (start < -2)
				return this.GetAnnotations(-2, -1).Concat(this.GetAnnotations(-1, count));
			else if (start < -1)
			{
				if (!this.AnnotationsByPage.TryGetValue(-2, out var annotations))
					return Enumerable.Empty<Annotation>();
				return annotations;
			}
			else
			{
				// Example: highestPage 10, start 3, count 0 clamps count to 8 and returns pages 3
				// to 10.
				if (start < 1)
					start = 1;
				var totalNumPages = this.highestPage - start + 1;
				if (count < 1 || count > totalNumPages)
					count = Math.Max(totalNumPages, 0);
				// A full range from page 1 returns every annotation, pageless ones included; with
				// highestPage -1, count clamps to 0 and the full-set branch is still taken.
				if (start > 1 || count < totalNumPages)
				{
					var annotationsByPage = this.AnnotationsByPage;
					return Enumerable.Range(start, count).Where(i => annotationsByPage.ContainsKey(i)).SelectMany(i => annotationsByPage[i]);
				}
				else
					return this.annotationDict.Values;
			}
		}

		public bool SetAnnotation(Annotation annotation, params string[] annotationIds)
		{
			var changed = false;
			if (annotation != null)
			{
				// With ids, the values are copied onto existing annotations only; unknown ids are
				// ignored and nothing is added.
				if (annotationIds.Length > 0)
				{
					foreach (var id in annotationIds.Where(i => this.AnnotationDict.ContainsKey(i)))
						if (annotation.CopyTo(this.AnnotationDict[id]))
							changed = true;
				}
				else
				{
					// The generated id is written into the caller's object before a clone is
					// stored, replacing any annotation with that id.
					if (string.IsNullOrWhiteSpace(annotation.Id))
						annotation.Id = IdUtil.GetId();
					this.AnnotationDict[annotation.Id] = annotation.Clone();
					changed = true;
				}
			}
			else
			{
				// A null annotation removes the listed ids.
				foreach (var id in annotationIds.Where(i => this.AnnotationDict.ContainsKey(i)))
				{
					this.AnnotationDict.Remove(id);
					changed = true;
				}
			}
			if (changed)
			{
				this.annotationsByPage = null;
				// Concatenating -1 keeps the floor at -1 when no annotation has a page.
				this.highestPage = this.AnnotationDict.Values.Select(a => a.Page.GetValueOrDefault(-2)).Concat(new[] { -1 }).Max();
				Save();
			}
			return changed;
		}

		public bool SetAnnotations(params Annotation[] annotations)
		{
			var changed = false;
			foreach (var annotation in annotations)
			{
				// Blank ids get a fresh id and are added; known ids are updated in place by
				// CopyTo; other ids are added as clones.
				if (string.IsNullOrWhiteSpace(annotation.Id))
					annotation.Id = IdUtil.GetId();
				else if (this.AnnotationDict.ContainsKey(annotation.Id))
				{
					if (!annotation.CopyTo(this.AnnotationDict[annotation.Id]))
						continue;
					changed = true;
					continue;
				}
				this.AnnotationDict[annotation.Id] = annotation.Clone();
				changed = true;
			}
			if (changed)
			{
				annotationsByPage = null;
				this.highestPage = this.AnnotationDict.Values.Select(a => a.Page.GetValueOrDefault(-2)).Concat(new[] { -1 }).Max();
				Save();
			}
			return changed;
		}
	}
}
