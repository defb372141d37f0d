// The two behaviour scripts share no code.
