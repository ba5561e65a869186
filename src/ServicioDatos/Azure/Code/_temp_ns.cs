// TEMPORARY (lead)
