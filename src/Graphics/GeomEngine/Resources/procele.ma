procele
Redefine las celdas del diseño con las de la biblioteca dada en /updcell:
