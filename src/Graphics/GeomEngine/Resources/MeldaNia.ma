MeldaNia
Aplica a los textos la justificación que guarda su enlace 0x1003/0x6789, para Usview
